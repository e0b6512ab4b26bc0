using System.Collections.Generic;
using System.Linq;

namespace ReaderUtils
{
	public class FlowPreferenceItem
    {
		/// <summary> pref data </summary>
		public string Group { get; set; }

		/// <summary> pref data </summary>
		public string Name { get; set; }

		/// <summary> pref data </summary>
		public object Value { get; set; }

        public FlowPreferenceItem()
        {
            this.Group = string.Empty;
            this.Name = string.Empty;
            this.Value = null;
        }

		public FlowPreferenceItem(string group, string name, object value)
		{
			this.Group = group;
			this.Name = name;
			this.Value = value;
		}
	}

	/// <summary> add some helper functions to flow preferences </summary>
	public static class FlowPreferenceItemExtensions
    {
        /// <summary> get a single value by its name; where groups share the name, the first one's </summary>
		/// <param name="prefKeyList"> pref key list source </param>
        /// <param name="keyName"> name of the key to look for </param>
		/// <returns> the value </returns>
		public static string GetValue(this ICollection<FlowPreferenceItem> prefKeyList, string keyName)
		{
			FlowPreferenceItem retval = prefKeyList.Where(x => x.Name == keyName).FirstOrDefault();

			if ( retval != null)
			{
				return retval.Value?.ToString() ?? string.Empty;
			}

			return string.Empty;
		}
	}
}
