namespace Tablet.SoftKeyboard.Example {
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    using Tablet.SoftKeyboard.BusinessLogic;
    using Tablet.SoftKeyboard.UI;

    /// <summary>
    /// Hosts the soft keyboard in a form, the way a host program does, with the shipped layout and skin.
    /// </summary>
    public class Program {
        [STAThread]
        public static void Main() {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Form form = new Form();
            form.Text = "Soft Keyboard";
            form.ClientSize = new Size(736, 216);

            KeyboardBusinessLogic logic = new KeyboardBusinessLogic(form);
            logic.ApplicationEvent += new KeyboardBusinessLogic.HookKeyEventHandler(ApplicationEventHandler);
            new KeyboardUserInterface(logic, Path.Combine(folder, "KeyboardLayouts.xml"), Path.Combine(folder, "SKLibrary.dll"));

            Application.Run(form);
        }

        /// <summary>
        /// Writes the name of the application key that was clicked.
        /// </summary>
        private static void ApplicationEventHandler(object sender, HookKeyEventArgs e) {
            Console.WriteLine(e.KeyDefinition.KeyName);
        }
    }
}
