// Stand-in for the EdgeJs host's own class CoreCLREmbedding, which the JavaScript host loads into the process
// and RubiconObject keeps alive. EdgeJs cannot run here; the example host calls RubiconObject directly.
public class CoreCLREmbedding
{
}
