/*
 * Immutable record of one configuration change: option name, device prefix text, change type, and
 * old and new values. The constructor sets each once without checks, and equality is by reference.
 */
namespace DXMXML
{
    public class Change
    {
        public Change(string name, string dXMPrefixString, string type, string oldValue, string newValue)
        {
            Name = name;
            DXMPrefixString = dXMPrefixString;           
            Type = type;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string Name { get; }
        public string DXMPrefixString { get; }      
        public string Type { get; }
        public string OldValue { get; }
        public string NewValue { get; }
    }
}
