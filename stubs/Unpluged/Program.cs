// Stand-in for the installed app, a separate program: it only opens a window.
using System.Windows.Forms;

internal class Program
{
    private static void Main()
    {
        Application.Run(new Form { Text = "Unpluged" });
    }
}
