/*
 * Stores the two user settings as attributes of the generator's XML element; LoadSettings keeps
 * the current value when an attribute is absent, and both values go through the property setters,
 * so an unparsable value throws.
 */
using System;
using System.Xml;
using CMEDB;

namespace OptL
{
    /// <summary>
    /// Исторические классические уровни (динамика открытого интереса страйков)
    /// </summary>
    public partial class ClassicOptionLevelsGenerator2 : LevelsGenerator2
    {
        public override void SaveSettings(XmlElement settings)
        {
            settings.SetAttribute("SaveCSV", SaveCSV.ToString());
            settings.SetAttribute("ContractN", ContractN);
        }

        public override void LoadSettings(XmlElement genSettings)
        {
            if (genSettings.HasAttribute("SaveCSV"))
                SaveCSV = (ClassicOptionLevelStyle)Enum.Parse(typeof(ClassicOptionLevelStyle), genSettings.GetAttribute("SaveCSV"));

            if (genSettings.HasAttribute("ContractN"))
                ContractN = genSettings.GetAttribute("ContractN");
        }
    }
}
