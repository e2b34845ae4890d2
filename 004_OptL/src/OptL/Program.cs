/*
 * Windows Forms entry point: registers the enum description provider, turns on visual styles,
 * picks GDI text rendering for controls, then runs MainForm until it closes.
 */
namespace OptL
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    static class Program
    {
        [STAThread]
        static void Main()
        {
            // The settings grid shows ClassicOptionLevelStyle by its FieldDisplayName names.
            TypeDescriptor.AddProvider(new EnumTypeDescriptionProvider(), typeof(ClassicOptionLevelStyle));
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
