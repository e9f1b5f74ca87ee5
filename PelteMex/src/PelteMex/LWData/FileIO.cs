using System;
using System.IO;
using System.Collections;
using System.Text;
using Brevity;
using PelteMex.Core;

namespace PelteMex.LWData {

#region Abbreviations

	// AbbreviationEnum
	//
	// Needed to implement the IEnumerator interface for the
	// Abbreviations class.
	public class AbbreviationEnum : IEnumerator {
		private TstDictionaryEnumerator	i;

		public AbbreviationEnum(TstDictionary dict)	{ i = dict.GetEnumerator(); }

		public bool MoveNext() { return i.MoveNext(); }
		public void Reset() { i.Reset(); }
		public object Current {
			get { return i.Current.Key; }
		}
	}


	// Abbreviations
	//
	// Class for managing the abbreviations that can be
	// expanded in a lastword.
	//
	// This class provides a file level interface to TstDictionary.
	//
	// Please do not add specific size constraints to this class
	// (e.g. the maximum size for an abbreviation).
	public class Abbreviations : IEnumerable {
		private TstDictionary dict;
		private string			filename;

		public Abbreviations() { dict = new TstDictionary(false); }

		// Implementation of IEnumerable required
		// to allow traversal with foreach
		public IEnumerator GetEnumerator() { return new AbbreviationEnum(dict); }

		// Abbreviation list is kept in a text file, in the form:
		//
		//	<abbreviation><tab><expansion><newline>
		//
		public void Open(string fname) {
			// The name is kept even when the file does not exist, so Flush creates it later.
			filename = fname;

			if (!File.Exists(fname)) {
				return;
			}

			StreamReader sr = null;

			try	{
				sr = new StreamReader(fname, true);

				string rec;
				while ((rec = sr.ReadLine()) != null) {
					string[] fields = rec.Split('\t');
					// Lines without exactly one tab are skipped; reading goes on with the
					// following lines.
					if (fields == null || fields.Length != 2) // unexpected line format
						continue;

					string abbr = fields[0].Trim();
					string expn = fields[1].Trim();
					// A repeated abbreviation in the file is skipped; the first occurrence is kept.
					if (!dict.ContainsKey(abbr))
						Add(abbr, expn);
				}
			}
			catch (IOException)	{
				// On a read error the list is emptied instead of being left half loaded.
				dict.Clear ();
				// The file name is dropped so that Flush leaves the file untouched.
				filename = null;
				throw;
			}
			finally {
				if (sr != null) {
					sr.Close();
				}
			}
		}

		public void Close() {
			Flush();
			// The object is unusable after Close.
			dict = null;
		}

		public bool Flush() {
			StreamWriter sw = null;

			if (filename == null) {
				return false;
			}

			try	{
				// Rewrites the whole file as UTF-16; Open detects this encoding from its byte
				// order mark.
				sw = new StreamWriter(filename, false, Encoding.Unicode);
				if (sw == null)	{
					return false;
				}

				foreach (object oAbbr in this)
				{
					string abbr = (string) oAbbr;
					string expn = GetExpansion(abbr);
					if (expn != null) {
						sw.WriteLine(abbr + "\t" +	expn); // tab-delimited: abbreviation<tab>expansion<newline>
					}
				}

				return true;
			}
			catch (IOException) {
				return false;
			}
			finally {
				if (sw != null)	{
					sw.Close();
				}
			}
		}

		// add a new abbreviation
		public void Add(string abbr, string expn) {
			if (dict.ContainsKey(abbr))	{
				throw new ArgumentException("Abbreviation already exists");
			}

			dict.Add(abbr, expn);
		}

		// remove an abbreviation
		public void Remove(string abbr)	{
			if (!dict.ContainsKey(abbr)) {
				throw new ArgumentException("Unknown abbreviation");
			}
			dict.Remove(abbr);
		}

		// modify an abbreviation (removes the existing abbreviation and adds this abbreviation)
		public void Modify(string abbr, string expn) {
			if (!dict.ContainsKey(abbr)) {
				throw new ArgumentException("Unknown abbreviation");
			}

			dict.Remove(abbr);
			dict.Add(abbr, expn);
		}

		// find out if the abbreviation is in the system
		public bool Exists(string abbr)	{ return dict.ContainsKey(abbr); }

		// find the expansion for the provided abbreviation, and return null if the dictionary doesn't have the abbreviation
		public string GetExpansion(string abbr) {
			TstDictionaryEntry dte = dict.Find(abbr);

			return (dte == null || !dte.IsKey) ? null : (string) dte.Value;
		}
	}

	#endregion

	#region Exc.txt
	// ExceptionEnum
	//
	// Needed to implement the IEnumerator interface for the
	// ExceptionManager class.
	public class ExceptionEnum : IEnumerator {
		private TstDictionaryEnumerator i;

		public ExceptionEnum(TstDictionary dict) { i = dict.GetEnumerator(); }

		public bool MoveNext() { return i.MoveNext(); }
		public void Reset() { i.Reset(); }
		public object Current {
			get { return i.Current.Key; }
		}

	}


	// Exception Manager
	//
	// Exception words are used to customize the text-to-speech
	// pronunciation.
	//
	// This class provides a file interface for the underlying
	// dictionary data structure. Whenever a transaction takes
	// place on the dictionary (i.e. modification), all data must
	// be written to the file to preserve the dictionary. Therefore,
	// it is recommended that not many operations be performed all
	// at once, as each file operation is time consuming.
	//
	// The client should not expose the entries by means of any
	// property for modification, as this class does not accommodate
	// that.
	public class ExceptionManager : IEnumerable {
		private TstDictionary	dict;
		private string			filename;

		public ExceptionManager() { dict = new TstDictionary(false); }

		// Implementation of IEnumerable required
		// to allow traversal with foreach
		public IEnumerator GetEnumerator() { return new ExceptionEnum(dict); }

		// Exceptions list is kept in a text file, in the form:
		//
		//	<exception><tab><pronunciation-exception><newline>
		//
		public void Open(string fname) {
			filename = fname;

			if (!File.Exists(fname))
				return;

			// On an exception the reader is not closed here.
			StreamReader sr = new StreamReader(fname, true);

			string rec;
			while ((rec = sr.ReadLine()) != null) {
				string[] fields = rec.Split('\t');
				// Malformed lines are skipped, as in Abbreviations.Open.
				if (fields == null || fields.Length != 2) // unexpected line format
					continue;

				string word = fields[0].Trim();
				string exc = fields[1].Trim();
				Add(word, exc);
			}
			
			sr.Close();
		}

		public void Close() {
			Flush();
			dict = null;
		}

		public bool Flush() {
			try	{
				// If writing fails the writer is left open.
				StreamWriter sw = new StreamWriter(filename, false, Encoding.Unicode);
				if (sw == null)
					return false;

				foreach (string o in this) {
					string exc = Find(o);
					if (exc != null) {
						// tab-delimited: exception<tab>pronunciation-exception<newline>
						sw.WriteLine(o + "\t" + exc);
					}
				}

				sw.Close();
				return true;
			}
			catch (IOException) {
				return false;
			}
		}

		/// <summary>
		/// Unlike Abbreviations.Add, a duplicate silently replaces the earlier entry, so the last
		/// line in the file wins.
		/// </summary>
		public void Add(string word, string exc) {
			if (dict.ContainsKey(word)) {
				dict.Remove(word);
			}

			dict.Add(word, exc);
		}

		public void Remove(string word) {
			if (!dict.ContainsKey(word)) {
				throw new ArgumentException("Unknown pronunciation exception");
			}

			dict.Remove(word);
		}

		public void Modify(string word, string exc) {
			if (!dict.ContainsKey(word)) {
				throw new ArgumentException("Unknown pronunciation exception");
			}

			dict.Remove(word);
			dict.Add(word, exc);
		}

		// find out if the exception is in the system
		public bool Exists(string word) { return dict.ContainsKey(word); }

		// Retrieve the pronunciation exception for the word
		public string Find(string word)
		{
 			TstDictionaryEntry tde = dict.Find(word);

			return (tde == null || !tde.IsKey) ? null : (string) tde.Value;
		}
    }
	#endregion
}
