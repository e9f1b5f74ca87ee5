/*
 * Bundles a template page path and name, a new page's path and name, and a variable value, all set
 * by the constructor and publicly writable.
 */
using PelteMex.Core;

namespace PelteMex.AseCore.Engine
{
	public class NewPageFromTemplateData
	{
		public string TemplatePagePathAndName;
		public string NewPagePath;
		public string NewPageName;
		public object VariableValue;

		public NewPageFromTemplateData (string templatePagePathAndName, string newPagePath, string newPageName, object variableValue)
		{
			TemplatePagePathAndName = templatePagePathAndName;
			NewPagePath = newPagePath;
			NewPageName = newPageName;
			VariableValue = variableValue;
		}
	}
}
