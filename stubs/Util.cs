// Stand-in for the host server's utility library: serialization of settings, label modifiers,
// captions, the property editor's attributes, list parsing and the error log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace IR.Integration.Util
{
    public static class IntegrationSerializeHelper
    {
        public static string SerializeItem<T>(T item)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, item);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Null for empty or unreadable text.
        /// </summary>
        public static T DeserializeItem<T>(string text) where T : class
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            try
            {
                using (var reader = new StringReader(text))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }

    public delegate string LabelDelegate(string label);

    /// <summary>
    /// The delegates that change the labels shown under a caption.
    /// </summary>
    public static class LabelModifier
    {
        private static readonly Dictionary<string, List<LabelDelegate>> s_Modifiers = new Dictionary<string, List<LabelDelegate>>();

        public static void AddModifier(string caption, LabelDelegate modifier)
        {
            lock (s_Modifiers)
            {
                if (!s_Modifiers.TryGetValue(caption, out var modifiers))
                    s_Modifiers[caption] = modifiers = new List<LabelDelegate>();
                modifiers.Add(modifier);
            }
        }

        public static void RemoveModifier(string caption, LabelDelegate modifier)
        {
            lock (s_Modifiers)
                if (s_Modifiers.TryGetValue(caption, out var modifiers))
                    modifiers.Remove(modifier);
        }
    }

    public static class CaptionHelper
    {
        /// <summary>
        /// The host translates captions; this stand-in has one language and gives the text back.
        /// </summary>
        public static string GetCaption(string text) => text;
    }

    // The host's property editor reads these attributes; nothing in this stand-in does.
    [AttributeUsage(AttributeTargets.Property)]
    public class EnumListAttribute : Attribute
    {
        public EnumListAttribute(Type enumType) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class TimeEditorAttribute : Attribute
    {
        public long MinimumValueMS { get; set; }

        public long MaximumValueMS { get; set; }

        public string EditMask { get; set; }
    }
}

namespace IR.Integriti.Common
{
    /// <summary>
    /// The part of the system that a log line comes from.
    /// </summary>
    public enum Sys { SW }

    public static class Misc
    {
        /// <summary>
        /// The values named in a comma-separated list; names that are not values are left out.
        /// </summary>
        public static List<T> ConvertCommaSeparatedStringToEnumList<T>(string text) where T : struct =>
            (text ?? "").Split(',').Select(name => Enum.TryParse(name.Trim(), out T value) ? (T?)value : null)
                .Where(value => value.HasValue).Select(value => value.Value).ToList();
    }
}

namespace IR.Integriti.Util
{
    public static class Log
    {
        public static void Error(string source, string message) => Console.Error.WriteLine($"[Error] {source}: {message}");
    }
}
