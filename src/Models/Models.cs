/*
 * Entities are stored through SQLite-Net, with relationships declared by SQLiteNetExtensions
 * attributes, and are serialized with Json.NET. ForeignKey ints pair with ManyToOne, OneToMany or
 * ManyToMany properties that the extension methods fill or write. Properties marked Ignore are
 * computed or set in memory and never stored. An AngleSharp formatter turns HTML into plain text.
 */
using DalneNia.Services;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using AngleSharp;

namespace DalneNia.Models
{
    public class Product
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string isbn { get; set; }
        public ProductTyp productTyp { get; set; }
        public string title { get; set; }
        public string subtitle { get; set; }
        public string shortDesc { get; set; }
        public string longDesc { get; set; }
        public string searchInfo { get; set; }
        /// <summary>
        /// Ignoring JSON nulls leaves an int property at its default 0 instead of failing
        /// deserialization.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int author_id { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int topic_id { get; set; }
        public string copyrightInfo { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [ForeignKey(typeof(MyFile))]
        public int coverFile_id { get; set; }
        public DateTime published { get; set; }
        public bool isOnline { get; set; }
        public decimal price { get; set; }
        public bool isReduced { get; set; }
        /// <summary>
        /// With these cascades, reading, inserting or deleting a product through the relationship
        /// methods also reads, inserts or deletes its cover file row.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead
            | CascadeOperation.CascadeInsert
            | CascadeOperation.CascadeDelete)]
        public MyFile coverFile { get; set; }
        /// <summary>
        /// ReadOnly means purchases are loaded with the product but never written through it;
        /// purchase rows must be saved on their own.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead, ReadOnly = true)]
        public List<ProductPurchase> purchases { get; set; }
        [Ignore, JsonIgnore]
        public string PriceText => "Kalender kaufen *";

        public enum ProductTyp
        {
            Calendar
        }
    }
    
    public class CalendarDay
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        [ForeignKey(typeof(Calendar))]
        public int calendar_id { get; set; }
        /// <summary>
        /// Stored as a string; CalendarDayNote.calendarDay_date is parsed with DateTime.TryParse,
        /// so the format must be one the current culture accepts.
        /// </summary>
        public string date { get; set; }
        public string scripture { get; set; }
        public string reference { get; set; }
        public string title { get; set; }
        public string text { get; set; }
        public string daily_reading { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int owner_id { get; set; }
        [JsonIgnore]
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead, ReadOnly = true)]
        public Calendar calendar { get; set; }
    }

    public class MyFile
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string name { get; set; }
        public string container { get; set; }
        public string type { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int size { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int product_id { get; set; }
        public string title { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int number { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int userId { get; set; }
        [Ignore, JsonIgnore]
        public string Url => Constants.ApiDownloadFileUrl + "/" + name;
    }


    public class Calendar
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int year { get; set; }
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead
            | CascadeOperation.CascadeInsert
            | CascadeOperation.CascadeDelete)]
        public Product product { get; set; }
        [ForeignKey(typeof(Product))]
        public int product_id { get; set; }
        public int version { get; set; }
        public string foreword { get; set; }
        public bool isIterative { get; set; }
        public bool isOneFree { get; set; }

        /// <summary>
        /// Not stored on the calendar row; days live in their own table keyed by calendar_id and
        /// must be assigned in code.
        /// </summary>
        [Ignore]
        public List<CalendarDay> calendarDays { get; set; }

        /// <summary>
        /// The link rows live in CalendarImageSet, pairing calendarId with myFileId.
        /// </summary>
        [ManyToMany(typeof(CalendarImageSet),
            CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert
            | CascadeOperation.CascadeDelete)]
        public List<MyFile> imageSet { get; set; }
        [Ignore]
        public bool isOnHome { get; set; }
    }

    /// <summary>
    /// Join table for Calendar.imageSet, with no primary key of its own.
    /// </summary>
    public class CalendarImageSet
    {
        [ForeignKey(typeof(Calendar))]
        public int calendarId { get; set; }

        [ForeignKey(typeof(MyFile))]
        public int myFileId { get; set; }
    }

    public class ProductPurchase
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        [ForeignKey(typeof(Product))]
        public int product_id { get; set; }
        public string purchaseId { get; set; }
        public string purchaseToken { get; set; }
    }
    public class TextSize
    {
        public int Size { get; set; }
        public string Title { get; set; }
    }

    public class CalendarDayNote
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        [ForeignKey(typeof(Calendar))]
        public int calendar_id { get; set; }
        public string calendarDay_date { get; set; }
        public string noteText { get; set; }
        public string noteTitle { get; set; }
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead
            | CascadeOperation.CascadeInsert
            | CascadeOperation.CascadeDelete)]
        [JsonIgnore]
        public Calendar calendar { get; set; }
        [JsonIgnore]
        [Ignore]
        public string ListSubtitle => calendar != null && calendar.product != null ?
            (DateTime.TryParse(calendarDay_date, out _) ? DateTime.Parse(calendarDay_date).ToShortDateString()
            + " | " + calendar.product.title : calendar.product.title ?? "") : "Kalender nicht installiert";
        [JsonIgnore]
        [Ignore]
        public string ListTitle {
            get
            {
                // The title wins over the text, and both go through GetSubstrIfLength with 33; a
                // note with neither shows "Blatt gemerkt".
                if (noteTitle != null && !string.IsNullOrEmpty(noteTitle))
                {
                    return FunctionsService.GetSubstrIfLength(noteTitle, 33);
                }
                if (noteText != null && !string.IsNullOrEmpty(noteText))
                {
                    return FunctionsService.GetSubstrIfLength(noteText, 33);
                }
                return "Blatt gemerkt";
            }
        }
    }

    /// <summary>
    /// Used as an AngleSharp formatter to flatten HTML to plain text: comments, doctypes and
    /// processing instructions vanish, text is emitted unescaped, attributes and closing tags are
    /// dropped, and opening tags become line breaks or a space.
    /// </summary>
    public class MyMarkupFormatter : IMarkupFormatter
    {
        string IMarkupFormatter.Comment(AngleSharp.Dom.IComment comment) => string.Empty;

        string IMarkupFormatter.Doctype(AngleSharp.Dom.IDocumentType doctype) => string.Empty;

        string IMarkupFormatter.Processing(AngleSharp.Dom.IProcessingInstruction processing) => string.Empty;

        string IMarkupFormatter.Text(AngleSharp.Dom.ICharacterData text) => text.Data;

        /// <summary>
        /// Example: "&lt;p&gt;A&lt;/p&gt;&lt;p&gt;B&lt;br&gt;C&lt;/p&gt;" becomes "\n\nA\n\nB\nC",
        /// so the output starts with line breaks; unlisted tags such as "b" add nothing.
        /// </summary>
        string IMarkupFormatter.OpenTag(AngleSharp.Dom.IElement element, bool selfClosing) =>
            element.LocalName switch
            {
                "p" => "\n\n",
                "br" => "\n",
                "blockquote" => "\n\n",
                "ul" => "\n",
                "ol" => "\n",
                "li" => "\n\n",
                "span" => " ",
                _ => string.Empty,
            };

        string IMarkupFormatter.CloseTag(AngleSharp.Dom.IElement element, bool selfClosing) => string.Empty;

        string IMarkupFormatter.LiteralText(AngleSharp.Dom.ICharacterData text) => text.Data;
    }
    public class AudioSpeed
    {
        public float Speed { get; set; }
        public string Title { get; set; }
    }
}
