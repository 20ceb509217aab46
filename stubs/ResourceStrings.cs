// Stand-in for the program's hidden string table (EncodingNames.ResourceStrings). The table's data
// is not part of the project and is not rebuilt here: every id reads as an empty string.
namespace SELDABEX.EncodingNames
{
    public static class ResourceStrings
    {
        public static string GetString(int id)
        {
            return "";
        }
    }
}
