// Stand-in for the script host's on-screen text: a subtitle is printed on the host's console.
namespace RDR2.UI
{
    public static class Screen
    {
        public static void ShowSubtitle(string text)
        {
            ScriptHost.Show("Subtitle: " + text);
        }
    }

    public class TextElement
    {
    }
}
