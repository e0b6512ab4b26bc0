using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ReaderUtils.FlowRemotePreferences
{
	/// <summary> the Flow server's RemotePreferences service </summary>
	[ServiceContract(Name = "RemotePreferences")]
	public interface IRemotePreferences
	{
		[OperationContract]
		PreferenceKey[] GetPreferenceKeys();
	}

	/// <summary> one preference key of the Flow server </summary>
	[DataContract]
	public class PreferenceKey
	{
		[DataMember]
		public string KeyGroupName { get; set; }

		[DataMember]
		public string KeyName { get; set; }

		[DataMember]
		public string KeyValue { get; set; }
	}

	/// <summary> client of the Flow server's RemotePreferences service </summary>
	public class RemotePreferencesClient : ClientBase<IRemotePreferences>, IRemotePreferences
	{
		public RemotePreferencesClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
		{
		}

		public PreferenceKey[] GetPreferenceKeys()
		{
			return Channel.GetPreferenceKeys();
		}
	}
}
