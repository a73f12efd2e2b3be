/*
 * Plain option item pairing a display Name with a stored Value. ToString returns Name, so a
 * ComboBox shows it without a template.
 */
namespace DaltaDor
{
    /// <summary>
    /// 下拉框选项：显示名称与取值
    /// </summary>
    public class GlobalComboBox
    {
        public string Name { get; set; } = "";

        public string Value { get; set; } = "";

        public GlobalComboBox()
        {
        }

        public GlobalComboBox(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
