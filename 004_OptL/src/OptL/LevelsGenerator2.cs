using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

namespace OptL
{
    /// <summary>
    /// A levels generator: writes the levels of the given bulletins through a template builder,
    /// and may hand back more files to be written beside the template.
    /// </summary>
    public abstract class LevelsGenerator2 : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Whether the template itself is to be written once the levels are added.</summary>
        [Browsable(false)]
        public abstract bool WritesTemplate { get; }

        public abstract IEnumerable<LevelsGeneratorAdditionalFile> GenerateTemplate(IEnumerable<DBParser> dbs, CurrencyInfo ci, ITemplateBuilder templateBuilder);

        public abstract void SaveSettings(XmlElement settings);

        public abstract void LoadSettings(XmlElement genSettings);

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class LevelsGeneratorAdditionalFile
    {
        public string Name { get; set; }
        public byte[] Data { get; set; }
    }
}
