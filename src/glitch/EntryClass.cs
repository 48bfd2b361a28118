/*
 * Runs the GIF export, where each .gif in the working directory becomes numbered BMP frames plus a
 * Lua frame-timing file.
 */
namespace glitch
{
    static class EntryClass
    {
        static void Main()
        {
            GifExportApp.RunDecoder();
        }
    }
}
