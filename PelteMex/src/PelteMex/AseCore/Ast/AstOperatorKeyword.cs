/*
 * Keeps a lazily built table that pairs the operator keywords AND, OR and NOT with their enum
 * values. It serves case-insensitive keyword checks and lookups of a keyword's text.
 */
using System;
using System.Xml.XPath;
using PelteMex.Core;

namespace PelteMex.AseCore.Ast
{
    public class AstOperatorKeyword
    {
        public AstOperatorKeywordType _type;
        public string _name;

        public AstOperatorKeyword(AstOperatorKeywordType type, string name)
        {
            _type = type;
            _name = name;
        }

        /// <summary>
        /// Linear search without case; a null name matches nothing.
        /// </summary>
        public static bool IsKeyword(string name)
        {
            MaybeBuildList();
            for (int i = 0; i < _keywordList.Length; i++)
            {
                if (string.Equals(name, _keywordList[i]._name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Indexes the table by the enum's numeric value, so the table's order And, Or, Not must
        /// match that numbering.
        /// </summary>
        public static string GetKeyword(AstOperatorKeywordType type)
        {
            MaybeBuildList();
            return _keywordList[(int)type]._name;
        }

        /// <summary>
        /// Builds the table on first use.
        /// </summary>
        private static void MaybeBuildList()
        {
            if (_keywordList == null)
            {
                _keywordList = new AstOperatorKeyword[]
					{
						new AstOperatorKeyword(AstOperatorKeywordType.And, "AND"),
						new AstOperatorKeyword(AstOperatorKeywordType.Or, "OR"),
						new AstOperatorKeyword(AstOperatorKeywordType.Not, "NOT")
					};
            }
        }
        private static AstOperatorKeyword[] _keywordList;
    }
}
