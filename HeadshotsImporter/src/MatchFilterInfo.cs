/*
 * Holds a grid filter expression, its column, and a count with an on/off flag.
 */
namespace HeadshotsImporter
{
    public class MatchFilterInfo
    {
        public string GridFilter { get; set; } = "";
        public string Column { get; set; } = "";

        public bool UseFilterCount { get; set; }
        public int FilterCount { get; set; }
    }
}
