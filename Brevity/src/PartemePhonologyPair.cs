namespace Brevity
{
    /// <summary>
    /// A parteme with one of its pronunciations, as found by a pronunciation look-up.
    /// </summary>
    public class PartemePhonologyPair
    {
        public Parteme Parteme { get; set; }
        public Phonology Phonology { get; set; }

        public PartemePhonologyPair(Parteme parteme, Phonology phonology)
        {
            Parteme = parteme;
            Phonology = phonology;
        }
    }
}
