namespace PelteMex.Core
{
    /// <summary>
    /// One piece of a MyPromptBuilder: its type and either a text or a number.
    /// </summary>
    public class MyPromptItem
    {
        public MyPromptItemType ItemType { get; private set; }
        public string TextValue { get; private set; }
        public int IntValue { get; private set; }

        public MyPromptItem(MyPromptItemType itemType, string textValue)
        {
            ItemType = itemType;
            TextValue = textValue;
        }

        public MyPromptItem(MyPromptItemType itemType, int intValue)
        {
            ItemType = itemType;
            IntValue = intValue;
        }
    }
}
