/*
 * Maps integer offsets to fixed strings through one switch. Several offsets share a text, for
 * example 8084 and 8126 both give "X". Any offset not listed gives an empty string rather than an
 * error, so a wrong offset fails silently.
 */
namespace h
{
    /// <summary>
    /// The string table: strings by their offset in the table.
    /// </summary>
    public static class av
    {
        public static string arf(int offset)
        {
            switch (offset)
            {
                case 8046: return ".png";
                case 8058: return ".jpg";
                case 8070: return ".jpeg";
                case 8084: case 8126: return "X";
                case 8090: case 8132: return "Y";
                case 8096: case 8138: return "Width";
                case 8110: case 8152: return "Height";
                case 13324: return "Viewbox";
                case 13342: return "Canvas";
                case 13358: return "DesignerCanvas";
                case 13390: return "CardBackBackground";
                case 13430: return "CardFrontBackground";
                case 13472: return "IsCardFront";
                case 13498: return "SelectedElement";
                case 13532: return "Canvas";
                case 25022: return "Are you sure you want to reset all of the settings?";
                case 25128: return "Reset settings";
                default: return string.Empty;
            }
        }
    }
}
