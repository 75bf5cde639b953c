/*
 * One image history entry: its position, size, layer id and creating command.
 */
namespace ImageResolver.Domain;

public class Layer
{
    public int Order { get; set; }
    public long Size { get; set; }
    public string LayerId { get; set; }
    public string Command { get; set; }
}
