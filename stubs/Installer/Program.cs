// Stand-in for GTClientNew's installer, which can't be had here. The update offer downloads it
// from stubs/Server and starts it; it only says what it stands for and installs nothing.
using System.Windows.Forms;

static class Program
{
    static void Main()
    {
        MessageBox.Show("This stand-in takes the place of the GTClientNew installer. Nothing is installed.",
            "GTClientNew Setup");
    }
}
