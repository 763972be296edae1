/*
 * Static settings shared across the app: the relative path of the properties XML file, plus
 * background, text and highlight colors for match states, search hits and tree node selection.
 * Every field is public and writable, so any code can change it at run time.
 */
using System.Drawing;

namespace IfcObjectsMatcher
{
    static class AppProperties
    {
        public static string ObjectsPropertiesXmlFilePath = "data\\Properties.xml";

        public static class MyColors
        {
            /// <summary>
            /// FromArgb with three arguments gives fully opaque colors.
            /// </summary>
            public static Color UnmatchedItemBackColor = Color.FromArgb(255, 228, 228);
            public static Color MatchedItemBackColor = Color.FromArgb(228, 255, 228);
            public static Color PartiallyMatchedItemBackColor = Color.FromArgb(255, 255, 192);

            public static Color HasAMatchPropositionItemBackColor = Color.FromArgb(228, 228, 255);
            public static Color DontNeedMatchItemBackColor = Color.FromArgb(224, 224, 224);
            public static Color DefaultStateColor = Color.White;

            public static Color SearchResultColor = Color.FromArgb(246, 185, 77);
            public static Color TextColor = Color.Black;
            public static Color SelectedNodeColor = Color.FromArgb(0, 0, 255);
            public static Color FocusedTreeNodeColor = Color.FromArgb(228, 228, 255);
        }

    }
}
