/*
 * Plain descriptive data for one engine. TtsMngr finds engines by an ordinal comparison on Uid.
 */
namespace Briteza.Tts
{
    public class TtsEngineInfo
    {
        public string DisplayName { get; set; }
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Uid { get; set; }
        public object Tag { get; set; }
    }
}
