// Stand-in for Colorful.Console (not served by any registry). The code only names it through the alias
// `using Console = Colorful.Console;` and spells every call System.Console.*, so no member is called.
namespace Colorful
{
    public static class Console
    {
    }
}
