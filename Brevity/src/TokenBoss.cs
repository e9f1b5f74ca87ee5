using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Brevity
{
    /// <summary>
    /// Base of the token stores (symbols, senses, lemmas, audios, videos): list access, XML and
    /// binary I/O, and the upkeep a model runs over all of them.
    /// </summary>
    public abstract class TokenBoss
    {
        /// <summary>
        /// The model that owns this store.
        /// </summary>
        public LanguageModel ParentModel { get; set; }

        /// <summary>
        /// True while loaded tokens still hold placeholders that ResolvePlaceholders must resolve.
        /// </summary>
        public bool HasPlaceholders { get; set; }

        public abstract int TokenCount { get; }

        public abstract IEnumerator<Token> GetTokenEnumerator();

        public abstract List<Token> GetTokenList();

        public abstract Token GetToken(int tokenID);

        public abstract void SaveToXML(string path, int version, SerializationContext context);

        public abstract void SaveToXML(XmlWriter xw, int version, SerializationContext context);

        public abstract void Load(string path, SerializationContext context);

        public abstract void LoadFromXML(string path, SerializationContext context);

        public abstract void SaveToBinary(string path, int version, SerializationContext context);

        public abstract void SaveToBinary(BinaryWriter bw, int version, SerializationContext context);

        public abstract void LoadFromBinary(string path, int minimumVersion, SerializationContext context);

        public abstract void LoadFromBinary(BinaryReader br, int minimumVersion, SerializationContext context);

        public abstract void ImportFromXML(string path, List<Tag> tagExclusionList, List<Tag> tagInclusionList, bool onlyMarkedTokens, SerializationContext context);

        public abstract void UpdateReferences();

        public abstract void ResolvePlaceholders(bool checkMarkedOnly, bool removeMissing);

        public abstract void Clear();

        public abstract void Normalize();
    }
}
