namespace HeadshotsImporter
{
    public class BinInfo
    {
        public int ID = -1;
        public string Name = "";
        public string BroadcastName = "";

        /// <summary>
        /// The display name of the bin object
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Name is a public field and can be set to null, so the display name falls back to
                // an empty string.
                return Name ?? "";
            }
        }
    }
}
