using System.Collections.Generic;
using ScrumTable.Common.Collections;

namespace ScrumTable.Config.UserManagement
{
    /// <summary>
    /// The colours an account shows its members in: member name and colour.
    /// </summary>
    public static class MemberColorsUtil
    {
        private static readonly string[] Palette = { "#FFE57373", "#FF64B5F6", "#FF81C784", "#FFFFB74D", "#FFBA68C8", "#FF4DB6AC", "#FFF06292", "#FFA1887F", "#FF90A4AE", "#FFDCE775" };

        /// <summary>
        /// Gives every member that has no colour yet one of the palette, in turn.
        /// </summary>
        public static void SetInitColors(this List<SerializablePair<string, string>> memberColors)
        {
            for (int i = 0; i < memberColors.Count; ++i)
            {
                if (string.IsNullOrEmpty(memberColors[i].Right))
                {
                    memberColors[i].Right = Palette[i % Palette.Length];
                }
            }
        }
    }
}
