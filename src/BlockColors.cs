using Android.Graphics;

namespace Zalvitra
{
    public static class BlockColors
    {
        /// <summary>
        /// The colour of the labels in a moderator's panel list.
        /// </summary>
        public static Color ModeratorColor()
        {
            return Color.Rgb(0, 36, 95);
        }
    }
}
