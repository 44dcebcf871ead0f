/*
 * Holds an image's temp-copy path and its name without extension.
 */
namespace Scoreboard_Assistant
{
    public class ImageItem
    {
        public string Path { set; get; }
        public string Name { set; get; }
    }
}
