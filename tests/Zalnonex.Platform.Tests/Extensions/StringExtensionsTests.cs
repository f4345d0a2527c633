// Rules the pages, the LMS client and the lists rest on: text read from XML is cleaned for display, colours are read
// from theme and content strings, server values are URL-decoded and UTF-8, versions compare by number, and the
// sorters and list helpers keep the orders and identities the program expects.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Utilities;

namespace Zalnonex.Platform.Tests.Extensions
{
	public class StringExtensionsTests
	{
		[Fact]
		public void TextFromXmlIsCleanedForDisplay()
		{
			// CleanUp trims both ends and collapses each run of spaces and tabs to one space. The
			// next line shows that a CR LF with spaces around it becomes a single \n, so line
			// breaks survive by default.
			Assert.Equal("Heat transfer", "\n\t\t Heat \t transfer\n\t".CleanUp());
			Assert.Equal("First line\nSecond line", "  First   line  \r\n   Second line ".CleanUp());
			// Passing true turns line breaks into spaces too, so the doubled break here becomes
			// one space.
			Assert.Equal("First line Second line", "First line\n\n  Second line".CleanUp(true));
			Assert.Equal("", " \n\t ".CleanUp(false));
			Assert.Equal("", "".CleanUp());
		}

		[Fact]
		public void ColoursAreReadFromHexStrings()
		{
			// Both the 0x and # prefixes are read. Six digits give an opaque colour, eight put the
			// last pair in alpha (0x80 here), and two digits fill only blue.
			Assert.Equal(new Color32(0xFF, 0x80, 0x00, 0xFF), (Color32)"0xFF8000".ToColor());
			Assert.Equal(new Color32(0x33, 0x66, 0x99, 0xFF), (Color32)StringExtensions.ToColor("#336699"));
			Assert.Equal(new Color32(0x10, 0x20, 0x30, 0x80), (Color32)"0x10203080".ToColor());
			Assert.Equal(new Color32(0x00, 0x00, 0xFF, 0xFF), (Color32)"0xFF".ToColor());
			Assert.Equal("0x336699", "0x336699".ToColor().GetHexColor());
			// A colour name rather than hex digits comes back as opaque black.
			Assert.Equal(new Color(0f, 0f, 0f, 1f), "red".ToColor());
		}

		[Fact]
		public void ServerValuesAreUrlDecodedUnquotedAndReadAsUtf8()
		{
			// The order matters: Unescape decodes %22 and each %C3%A9 byte to one char, TrimQuotes
			// then drops the quotes, and FromUtf8 joins the C3 A9 pair into é.
			Assert.Equal("Café fermé", "%22Caf%C3%A9%20ferm%C3%A9%22".Unescape().TrimQuotes().FromUtf8());
			Assert.Equal("a+b €", "a+b%20%u20AC".Unescape().FromUtf8());
			Assert.Equal("Crème", "Crème".FromUtf8());
		}

		[Fact]
		public void VersionsCompareByNumberPartByPart()
		{
			// Parts compare as numbers, so 10 beats 9 although "1.10" sorts lower as text. A
			// missing part counts as zero ("2.0" equals "2"), and an empty string is below any
			// version.
			Assert.Equal(1, StringExtensions.CompareVersions("1.10.0", "1.9"));
			Assert.Equal(-1, StringExtensions.CompareVersions("2.1.3", "2.1.4"));
			Assert.Equal(0, StringExtensions.CompareVersions("2.0", "2"));
			Assert.Equal(1, StringExtensions.CompareVersions("3.0.1", ""));
		}

		[Fact]
		public void LanguageCodesAreFoundInFileNamesAndTranslationCodes()
		{
			Assert.Equal("intro.xml", LocalizationUtilities.StripLanguageCodeFromFileName("intro_de.xml"));
			Assert.True(LocalizationUtilities.IsValidTranslationAlternateCode("fr_2"));
			Assert.False(LocalizationUtilities.IsValidTranslationAlternateCode("fr_b"));
			Assert.False(LocalizationUtilities.IsValidTranslationAlternateCode("fr_2_3"));
		}

		[Fact]
		public void SortersOrderNumbersByValueAndAnswerOnlyMinusOneZeroOrOne()
		{
			var items = new List<string> { "Item 10", "10", "9", "Item 2", "1" };
			items.Sort(new StringX.NumericSorter());
			// Pure numbers come first in numeric order (1, 9, 10), then text with numbers inside,
			// where 2 precedes 10 unlike plain text order.
			Assert.Equal(new[] { "1", "9", "10", "Item 2", "Item 10" }, items);
			Assert.Equal(-1, new StringX.AlphabeticSorter().Compare("apple", "zebra"));
			// AlphabeticSorter is case-sensitive and puts "Zebra" before "apple"; the
			// case-insensitive one reverses that, and NumericSorterCaseInsensitive treats 07 and 7
			// as equal.
			Assert.Equal(-1, new StringX.AlphabeticSorter().Compare("Zebra", "apple"));
			Assert.Equal(1, new StringX.AlphabeticSorterCaseInsensitive().Compare("Zebra", "apple"));
			Assert.Equal(0, new StringX.NumericSorterCaseInsensitive().Compare("Item 07", "item 7"));
		}

		class Instruction
		{
			public string caption;
			public override bool Equals(object other) => other is Instruction i && i.caption == caption;
			public override int GetHashCode() => caption.GetHashCode();
		}

		[Fact]
		public void ListsKeepEqualItemsOnceAndSortStably()
		{
			var shown = new List<Instruction> { new Instruction { caption = "Click" } };
			var requested = new List<Instruction> { new Instruction { caption = "Click" }, new Instruction { caption = "Drag" } };
			shown.AddRangeUnique(requested);
			Assert.Equal(2, shown.Count);
			// The equal "Click" was skipped, so the list keeps its own object and not
			// requested[0], while "Drag" was added as that very object.
			Assert.False(shown.ContainsReference(requested[0]));
			Assert.True(shown.ContainsReference(requested[1]));

			var order = new List<string> { "b1", "a1", "b2", "a2", "c1" };
			// The comparer sees only the first letter, so items with equal keys keep their input
			// order, as a stable sort must.
			order.InsertionSort((x, y) => x[0].CompareTo(y[0]));
			Assert.Equal(new[] { "a1", "a2", "b1", "b2", "c1" }, order);
			string[] array = { "b1", "a1", "b2" };
			array.InsertionSort((x, y) => x[0].CompareTo(y[0]));
			Assert.Equal(new[] { "a1", "b1", "b2" }, array);
		}
	}
}
