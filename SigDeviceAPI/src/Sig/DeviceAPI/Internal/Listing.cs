using System.Drawing;
using System.Windows.Forms;

namespace Sig.DeviceAPI.Internal;

/// <summary>
/// The pad picker of Driver.DeviceSearch. Selection is the chosen pad name, or null when the dialog
/// is closed without OK. The captions follow the driver's Language, given by its number.
/// </summary>
internal class Listing : Form
{
    // Title, OK, Cancel in the order of the Language enum.
    private static readonly string[][] captions =
    {
        new[] { "Select a signature pad", "OK", "Cancel" },
        new[] { "Choisir un pad de signature", "OK", "Annuler" },
        new[] { "Unterschriftenpad auswählen", "OK", "Abbrechen" },
        new[] { "Seleccionar un pad de firma", "Aceptar", "Cancelar" },
        new[] { "Selezionare un pad di firma", "OK", "Annulla" },
        new[] { "Выберите планшет для подписи", "OK", "Отмена" },
    };

    private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

    internal string? Selection { get; private set; }

    internal Listing(string[] padStrings, int language)
    {
        var caption = captions[0 <= language && language < captions.Length ? language : 0];
        var ok = new Button { Text = caption[1], DialogResult = DialogResult.OK, Dock = DockStyle.Right };
        var cancel = new Button { Text = caption[2], DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
        var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30, Padding = new Padding(3) };
        buttons.Controls.Add(ok);
        buttons.Controls.Add(cancel);
        Controls.Add(list);
        Controls.Add(buttons);

        list.Items.AddRange(padStrings ?? new string[0]);
        if (0 < list.Items.Count)
            list.SelectedIndex = 0;
        list.DoubleClick += (_, _) => DialogResult = DialogResult.OK;
        FormClosed += (_, _) => Selection = DialogResult.OK == DialogResult ? list.SelectedItem as string : null;

        Text = caption[0];
        AcceptButton = ok;
        CancelButton = cancel;
        ClientSize = new Size(360, 220);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MinimizeBox = MaximizeBox = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        TopMost = true;
    }
}
