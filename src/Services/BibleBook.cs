/*
 * Holds the table of Bible books and builds from it a regular expression that finds German verse
 * references such as "Joh 3,16" in running text. Only each book's short name (Item3) goes into the
 * pattern; the URL token and full name are not used in this file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DalneNia.Services
{
    /// <summary>
    /// GetBibleVersePattern builds its pattern from Books on every call and caches nothing, so a
    /// change to the list shows up in the next pattern it returns.
    /// </summary>
    public static class BibleBook
    {
        /// <summary>
        /// The books in canonical order: the book's token in the Bible app's URL, its German name and
        /// its German short name as references write it. A short name never contains the short name of
        /// a later book, so replacing them in reverse order replaces each reference's own book.
        /// </summary>
        public static readonly List<(string, string, string)> Books = new List<(string, string, string)>
        {
            ("Gen", "1. Mose", "1. Mose"),
            ("Exod", "2. Mose", "2. Mose"),
            ("Lev", "3. Mose", "3. Mose"),
            ("Num", "4. Mose", "4. Mose"),
            ("Deut", "5. Mose", "5. Mose"),
            ("Josh", "Josua", "Jos"),
            ("Judg", "Richter", "Ri"),
            ("Ruth", "Rut", "Rut"),
            ("1Sam", "1. Samuel", "1. Sam"),
            ("2Sam", "2. Samuel", "2. Sam"),
            ("1Kgs", "1. Könige", "1. Kön"),
            ("2Kgs", "2. Könige", "2. Kön"),
            ("1Chr", "1. Chronik", "1. Chr"),
            ("2Chr", "2. Chronik", "2. Chr"),
            ("Ezra", "Esra", "Esra"),
            ("Neh", "Nehemia", "Neh"),
            ("Esth", "Ester", "Est"),
            ("Job", "Hiob", "Hiob"),
            ("Ps", "Psalmen", "Ps"),
            ("Prov", "Sprüche", "Spr"),
            ("Eccl", "Prediger", "Pred"),
            ("Song", "Hoheslied", "Hld"),
            ("Isa", "Jesaja", "Jes"),
            ("Jer", "Jeremia", "Jer"),
            ("Lam", "Klagelieder", "Klgl"),
            ("Ezek", "Hesekiel", "Hes"),
            ("Dan", "Daniel", "Dan"),
            ("Hos", "Hosea", "Hos"),
            ("Joel", "Joel", "Joel"),
            ("Amos", "Amos", "Am"),
            ("Obad", "Obadja", "Obd"),
            ("Jonah", "Jona", "Jona"),
            ("Mic", "Micha", "Mi"),
            ("Nah", "Nahum", "Nah"),
            ("Hab", "Habakuk", "Hab"),
            ("Zeph", "Zefanja", "Zef"),
            ("Hag", "Haggai", "Hag"),
            ("Zech", "Sacharja", "Sach"),
            ("Mal", "Maleachi", "Mal"),
            ("Matt", "Matthäus", "Mt"),
            ("Mark", "Markus", "Mk"),
            ("Luke", "Lukas", "Lk"),
            ("John", "Johannes", "Joh"),
            ("Acts", "Apostelgeschichte", "Apg"),
            ("Rom", "Römer", "Röm"),
            ("1Cor", "1. Korinther", "1. Kor"),
            ("2Cor", "2. Korinther", "2. Kor"),
            ("Gal", "Galater", "Gal"),
            ("Eph", "Epheser", "Eph"),
            ("Phil", "Philipper", "Phil"),
            ("Col", "Kolosser", "Kol"),
            ("1Thess", "1. Thessalonicher", "1. Thess"),
            ("2Thess", "2. Thessalonicher", "2. Thess"),
            ("1Tim", "1. Timotheus", "1. Tim"),
            ("2Tim", "2. Timotheus", "2. Tim"),
            ("Titus", "Titus", "Tit"),
            ("Phlm", "Philemon", "Phlm"),
            ("Heb", "Hebräer", "Hebr"),
            ("Jas", "Jakobus", "Jak"),
            ("1Pet", "1. Petrus", "1. Petr"),
            ("2Pet", "2. Petrus", "2. Petr"),
            ("1Jn", "1. Johannes", "1. Joh"),
            ("2Jn", "2. Johannes", "2. Joh"),
            ("3Jn", "3. Johannes", "3. Joh"),
            ("Jude", "Judas", "Jud"),
            ("Rev", "Offenbarung", "Offb")
        };

        /// <summary>
        /// One reference: book, chapter and optional verses, e.g. "Joh 3,16", "Joh 3,16-18" or
        /// "1. Mose 1,1.3".
        /// </summary>
        public static string GetBibleVersePattern()
        {
            // Escaping keeps the dot in names such as "1. Mose" literal instead of "any
            // character". Sorting longest first means that where two names could start at the same
            // place, the longer one is tried first. OrderByDescending is stable, so names of equal
            // length keep their canonical order.
            var books = string.Join("|", Books.Select(b => Regex.Escape(b.Item3)).OrderByDescending(b => b.Length));
            // The doubled braces become {1,3} in the pattern. The lookbehind refuses a start
            // directly after a letter, digit, underscore or dot. Trace of "Joh 3,16-18": "Joh", a
            // space, chapter "3", then ",16" and the repeated group takes "-18". "1. Mose 1,1.3"
            // gives ",1" then ".3". Without a comma, only book and chapter match, as in "Ps 23".
            // Each number has one to three digits, which is enough for "Ps 119,176".
            return $@"(?<![\w.])(?:{books}) \d{{1,3}}(?:,\d{{1,3}}(?:[-.]\d{{1,3}})*)?";
        }
    }
}
