/*
 * Collects text entries under named sections in one static, process-wide list and writes them to a
 * text file. AddString finds or creates a section by name. In it, AddString overwrites the text of
 * the entry with the same key or appends a new entry. Every text change stamps the entry with the
 * local time. WriteFile prints a header line per section followed by one formatted line per entry,
 * in insertion order.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;

public class StringTableUtility
{
    public class Section
    {
        public string Name
        {
            get; private set;
        }

        public readonly List<Entry> Entries = new List<Entry>();

        public Section(string a_name)
        {
            Name = a_name;
        }
    }

    public class Entry
    {
        public string Key
        {
            get; private set;
        }
        /// <summary>
        /// Computed on every read from the current Text, so it always matches the latest text.
        /// </summary>
        public string HashCode
        {
            get { return HashAlgorithms.DJBHash(Text).ToString(); }
        }
        public DateTime Update
        {
            get;private set;
        }

        string m_text = null;
        public string Text
        {
            get { return m_text; }
            // Any assignment refreshes Update, even if the text is unchanged.
            set { m_text = value; Update = DateTime.Now; }
        }

        public Entry(string a_key, string a_text)
        {
            Key     = a_key;
            Text    = a_text;
            Update  = DateTime.Now;
        }

        /// <summary>
        /// Produces "[key|hash|timestamp] text": the key is left-aligned and padded to 30
        /// characters, and the hash is right-aligned in 11. A key longer than 30 characters is not
        /// truncated and shifts the columns.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{1}{3,-30}{0}{4,11}{0}{5}{2} {6}", StringTableUtility.SEPARATOR, StringTableUtility.START_DELIM, StringTableUtility.END_DELIM, Key, HashCode, Update.ToString("MM/dd/yyyy HH:mm:ss"), Text);
        }
    }

    readonly static List<Section> Sections = new List<Section>();

    public const char START_DELIM = '[';
    public const char END_DELIM   = ']';
    public const char SEPARATOR   = '|';

    public static void Clear()
    {
        Sections.Clear();
    }

    /// <summary>
    /// Will add a section if it does not already exist.  Updates/adds to the string if its in the section already
    /// It will update the internal Update time in the entry based on the date time.
    /// </summary>
    public static void AddString(string a_section, string a_key, string a_text)
    {
        // Sections are matched by exact, case-sensitive name.
        Section section = Sections.FirstOrDefault(a_findSection => (a_findSection.Name == a_section));
        if (section == null)
        {
            section = new Section(a_section);
            Sections.Add(section);
        }

        //Update
        foreach (Entry entry in section.Entries.Where(a_findEntry => (a_findEntry.Key == a_key)))
        {
            // Returns after the first match. AddString only appends when no entry has the key, so
            // a section holds at most one entry per key.
            entry.Text = a_text;
            return;
        }

        //Otherwise, add a new one
        section.Entries.Add(new Entry(a_key, a_text));
    }

    /// <summary>
    /// Write the strings out to the file
    /// </summary>
    public static void WriteFile(string a_filename)
    {
        // Creates the file or overwrites an existing one; disposing the writer flushes the output.
        using (StreamWriter writer = new StreamWriter(a_filename))
        {
            WriteStrings(writer);
        }
    }

    static void WriteStrings(TextWriter a_writer)
    {
        foreach (Section section in Sections)
        {
            a_writer.WriteLine("### " + section.Name + " ###");

            foreach (var entry in section.Entries)
            {
                a_writer.WriteLine(entry);
            }
        }
    }
}
