/*
 * Exposes a static array of two predefined shape groups: a chat balloon and a star path.
 */
namespace PelteMex.Rubicon.Themes
{
    public static class ShapeGroups
    {
        public static ShapeGroup[] Groups = new ShapeGroup[]
        {
            ChatBalloons.ChatBalloon,
            Stars.StarPath
        };
    }
}
