/*
 * Builds a WPF TextBlock from a string by wrapping it in TextBlock XAML and parsing it with
 * XamlReader. This turns inline Bold tags, or {0} and {1} markers, into bold runs, and returns
 * null for null input or XAML that fails to parse.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using Tobii.Cx.HWConfigurationTool.Logging;

namespace Tobii.Cx.HWConfigurationTool.Utils
{
    public static class TextUtils
    {
        /// <summary>
        /// Parse a string with "&lt;Bold>" and "&lt;/Bold>" tags and creates a TextBlock from it.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static TextBlock FormatBoldString(string input)
        {
            return FormatBoldString(input, false);
        }

        public static TextBlock FormatBoldString(string input, bool wrapText)
        {
            TextBlock textBlock = null;
            if (input != null)
            {
                // Both markers must be present. For example, "Press {0}Next{1}" becomes "Press
                // <Bold>Next</Bold>". This string.Format runs outside the try, so a
                // FormatException from other braces reaches the caller.
                if (input.IndexOf("{0}") > -1 && input.IndexOf("{1}") > -1)
                {   // String contains {0} and {1} format markers
                    input = string.Format(input, "<Bold>", "</Bold>");
                }
                // The default XAML namespace lets XamlReader resolve TextBlock and Bold, and
                // xml:space="preserve" keeps spaces around the bold runs.
                var inputXml = String.Format("<TextBlock xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" {0} {1}>{2}</TextBlock>", (wrapText ? "TextWrapping=\"Wrap\"" : string.Empty), "xml:space=\"preserve\"", input);
                try
                {
                    // Input that is not well-formed XAML, such as an unescaped & or <, throws
                    // here. The exception is logged, and the method returns null.
                    textBlock = XamlReader.Parse(inputXml) as TextBlock;
                }
                catch (Exception ex)
                {
                    Log.Warn("Could not format bold text", ex);
                }
            }
            return textBlock;
        }
    }
}
