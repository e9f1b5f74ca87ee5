using System.IO;
using System.Text.RegularExpressions;

namespace PelteMex.LWData
{
  public static class Utilities
  {
    /// <summary>
    /// Deletes the given file, taking into consideration files that are write-protected.
    /// </summary>
    /// <param name="path">The path to the file to be deleted.</param>
    public static void DeleteFile(string path)
    {
      if (!File.Exists(path))
        return;

      // A read-only file would make File.Delete fail, so the flag is cleared first.
      if ((File.GetAttributes(path) & (FileAttributes.ReadOnly)) == FileAttributes.ReadOnly)
        File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);

      try
      {
        File.Delete(path);
      }
      catch
      {
        // Don't show a message here since this is a fail-safe.
      }
    }
        
    /// <summary>
    /// Returns the full path, not just the name; the loop ends only when a candidate path does not
    /// exist.
    /// </summary>
    public static string GetUniqueFileName(string name, string extension, string dir)
    {
      string unique = name;
      string uniqueWithPath = Path.Combine(dir, unique + extension);

      while (File.Exists(uniqueWithPath))
      {
        unique = GetUniqueNameCandidate(unique);
        uniqueWithPath = Path.Combine(dir, unique + extension);
      }

      return uniqueWithPath;
    }

    /// <summary>
    /// Example: "Report" becomes "Report(2)", and "Report(2)" becomes "Report(3)".
    /// </summary>
    public static string GetUniqueNameCandidate(string baseName)
    {
      // look for ( # )
      Regex regexNumber = new Regex(@"\([0-9]+\)$" , RegexOptions.IgnoreCase);
      // The pattern is anchored to the end, so there is at most one match.
      MatchCollection originalName = regexNumber.Matches(baseName);
      string uniqueName;
      if (originalName.Count <= 0)
      { // no number in name so add " (2)"
        // No space is inserted, though the comment above mentions one.
        uniqueName =  baseName + "(2)";
      }
      else
      { // seen this name before. add one to number.
        Match m = originalName[0];// last occurance is only one
        // Convert.ToInt16 throws on numbers above 32767 in parentheses.
        int j = System.Convert.ToInt16(m.ToString().Replace("(", "").Replace(")", ""));
        j++;
        string newNumber = "(" + j + ")";
        uniqueName = baseName.Substring(0, (baseName.Length - m.ToString().Length)) + newNumber;
      }
      return uniqueName;
    }
  }
}
