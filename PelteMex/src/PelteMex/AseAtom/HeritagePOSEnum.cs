/*
 * Parts of speech to pick from, with Any first at value 0, and finer noun and verb kinds.
 */
namespace PelteMex.AseAtom
{
	public enum HeritagePOSEnum
	{
		Any,
		Adjective,
		Adverb,
		Article,
		Conjunction,
		Contraction,
		Interjection,
		Noun,
		PluralNoun,
		ProperNoun,
		Prefix,
		Preposition,
		Pronoun,
		Suffix,
		Verb,
		TransitiveVerb,
		IntransitiveVerb
	}
}
