/*
 * Exercises the dictionary engine against the EnglishGerman.dict and GermanEnglish.dict files. The
 * tests cover the events a posted Operation raises and their order, the three phrase filters, and
 * the article, sound and not-found answers of StreamUriWinRTResolver. Record attaches a logging
 * handler to every event before posting, so asserting on its list checks both which events fired
 * and their order. Several tests post a TOC operation first only to set the current dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DictionaryManager;
using Windows.Storage.Streams;
using Xunit;

// The engine's registry and current dictionary are static, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenraFen.Tests
{
    public class DictionaryManagerTests
    {
        private const string English = "EnglishGerman.dict";
        private const string German = "GermanEnglish.dict";

        /// <summary>
        /// xUnit creates a new instance for each test, so both files are loaded again and
        /// re-registered, replacing the earlier entries of the same name.
        /// </summary>
        public DictionaryManagerTests()
        {
            Dictionary.AddDictionary(English);
            Dictionary.AddDictionary(German);
        }

        private static List<string> Record(Operation operation)
        {
            var events = new List<string>();
            operation.errorHandler += (op, code) => events.Add("error " + code);
            operation.TOCLoadedHandler += (op, page) => events.Add("toc " + page.size());
            operation.variantsHandler += (phrases, hrefs) => events.Add("variants " + string.Join(",", phrases) + " " + string.Join(",", hrefs));
            operation.listPositionChangedHandler += (op, pos) => events.Add("position " + pos);
            operation.documentLaodedHandler += title => events.Add("loaded " + title);
            operation.documentNotFoundHandler += text => events.Add("not found " + text);
            operation.operationCompletedHandler += op => events.Add("completed");
            // post runs synchronously, so the list is complete when it returns.
            operation.post();
            return events;
        }

        [Fact]
        public void LoadTOCGivesRootPageWithSubPagesAndLeaves()
        {
            TOCPage root = null;
            Operation operation = Operation.crateLoadTOC(English);
            operation.TOCLoadedHandler += (op, page) => root = page;

            // The root has 3 items: item 0 is a folder with an empty url, and item 2 is a leaf
            // with its own url.
            Assert.Equal(new[] { "toc 3", "completed" }, Record(operation));
            Assert.Equal("Animals", root.title(0));
            Assert.Equal("", root.url(0));
            Assert.Equal("dog", root.page(0).title(1));
            Assert.Equal("?phrase=dog", root.page(0).url(1));
            Assert.Null(root.page(2));
            Assert.Equal("?phrase=house", root.url(2));
            // The TOC post also made English current, and its name attribute is read here.
            Assert.Equal("Sample Press English-German", Dictionary.currentDictionary().getName());
        }

        [Fact]
        public void PhraseFoundGivesHomonymsPositionAndSwitchesDictionary()
        {
            Operation.crateLoadTOC(German).post();
            Operation operation = Operation.crateLoadPhraseDefinitionOperation(English, "BANK");

            // The lookup ignores case. Two bank entries sit at 1 and 2, the first position not
            // less than BANK is 1, and loaded reports the phrase as stored, not as typed.
            Assert.Equal(new[] { "variants bank,bank ?idx=1,?idx=2", "position 1", "loaded bank", "completed" }, Record(operation));
            // German was current before, but the phrase operation replaced it with English.
            Assert.Equal(English, Dictionary.currentDictionary().id());
            Assert.Equal("en", Dictionary.currentDictionary().getLang());
            Assert.Equal("apple", Dictionary.currentDictionary().phrase(0));
            Assert.Equal(14u, Dictionary.currentDictionary().phraseCount());
        }

        [Fact]
        public void PhraseNotFoundGivesInsertPosition()
        {
            Operation operation = Operation.crateLoadPhraseListDefinitionOperation(English, "good day");

            // Uri.EscapeDataString turns the space into %20.
            Assert.Equal("EnglishGerman.dict?phrase=good%20day", operation.url());
            // With no match, the phrase and href lists are empty, hence the two spaces in
            // "variants  ". Position 8 is where "good day" would fall among the 14 sorted phrases.
            Assert.Equal(new[] { "variants  ", "position 8", "not found good day", "completed" }, Record(operation));
        }

        [Fact]
        public void UnknownDictionaryRaisesOnlyErrorAndKeepsCurrent()
        {
            Operation.crateLoadTOC(German).post();

            List<string> events = Record(Operation.crateLoadPhraseDefinitionOperation("Missing.dict", "house"));

            // The lookup fails before makeCurrent, so no other event fires, not even completed,
            // and German stays current.
            Assert.Equal(new[] { "error " + Operation.DictionaryNotFound }, events);
            Assert.NotEqual(0, Operation.DictionaryNotFound);
            Assert.Equal(German, Dictionary.currentDictionary().id());
        }

        [Fact]
        public void WordFilterMatchesBeginningOfAnyWord()
        {
            Assert.True(Filter.CorrespondToWord("Good morning", "MOR"));
            Assert.True(Filter.CorrespondToWord("ice-cream", "cre"));
            // "orn" starts in the middle of a word, so it does not count.
            Assert.False(Filter.CorrespondToWord("good morning", "orn"));
        }

        [Fact]
        public void FuzzyFilterAllowsOneEdit()
        {
            // SCHOL stops at index 4, and the first check succeeds because no text is left after
            // one changed letter. hoise passes the same check with "se". treee passes the
            // dropped-letter check at the end of tree.
            Assert.True(Filter.CorrespondToFuzzy("school", "SCHOL"));
            Assert.True(Filter.CorrespondToFuzzy("house", "hoise"));
            Assert.True(Filter.CorrespondToFuzzy("tree", "treee"));
            Assert.False(Filter.CorrespondToFuzzy("friend", "fxxend"));
            Assert.False(Filter.CorrespondToFuzzy("tree", "treeee"));
        }

        [Fact]
        public void WildFilterMatchesWholePhrase()
        {
            // '*' spans "ood " and '?' the i; cat* allows an empty run. The pattern is anchored at
            // both ends, so "cat" fails on cats, and ca? needs exactly one more character.
            Assert.True(Filter.CorrespondToWild("Good morning", "g*MORN?NG"));
            Assert.True(Filter.CorrespondToWild("cat", "cat*"));
            Assert.False(Filter.CorrespondToWild("cats", "cat"));
            Assert.False(Filter.CorrespondToWild("ca", "ca?"));
        }

        private static string Serve(StreamUriWinRTResolver resolver, string url)
        {
            // GetResults can be read at once because the resolver's answer is an operation that
            // has already completed.
            IInputStream stream = resolver.UriToStreamAsync(new Uri("ms-local-stream://app_4d79546167/" + url)).GetResults();
            return new StreamReader(stream.AsStreamForRead(), Encoding.UTF8).ReadToEnd();
        }

        [Fact]
        public void ResolverServesArticleByIndexOrEscapedPhrase()
        {
            var resolver = new StreamUriWinRTResolver();
            var loaded = new List<string>();
            resolver.documentLaodedHandler += (title, id, url) => loaded.Add(title + " " + id + " " + url);
            Operation.crateLoadTOC(English).post();

            string byIndex = Serve(resolver, "EnglishGerman.dict?idx=2");
            // %3F is an escaped '?' inside the path segment. The resolver unescapes segment and
            // query together, so the request still splits into dictionary id and phrase.
            string byPhrase = Serve(resolver, "GermanEnglish.dict%3Fphrase=guten%20Morgen");

            Assert.Contains("<a lang=\"de\">Ufer</a>", byIndex);
            Assert.Contains("window.external.notify", byIndex);
            Assert.Contains("<a lang=\"en\">good morning</a>", byPhrase);
            // The German article is found by phrase but reported with its idx url, position 8.
            Assert.Equal(new[] { "bank EnglishGerman.dict EnglishGerman.dict?idx=2", "guten Morgen GermanEnglish.dict GermanEnglish.dict?idx=8" }, loaded);
            // Serving replaced the English dictionary set by the TOC post with German.
            Assert.Equal(German, Dictionary.currentDictionary().id());
        }

        [Fact]
        public void ResolverPlaysSoundAndAnswersEmpty()
        {
            var resolver = new StreamUriWinRTResolver();
            byte[] sound = null;
            // Reads up to 1000 bytes; only the first four, a RIFF header, are checked.
            resolver.playSound += stream => sound = new BinaryReader(stream.AsStreamForRead()).ReadBytes(1000);

            // A found sound answers with an empty page and passes its bytes to playSound instead.
            Assert.Equal("", Serve(resolver, "EnglishGerman.dict?sound=house"));
            Assert.Equal("RIFF", Encoding.ASCII.GetString(sound, 0, 4));
        }

        [Fact]
        public void ResolverReportsWhatItCannotFind()
        {
            var resolver = new StreamUriWinRTResolver();
            var missing = new List<string>();
            resolver.documentNotFoundHandler += text => missing.Add(text);
            resolver.documentLaodedHandler += (title, id, url) => missing.Add("loaded " + title);

            Assert.Equal("", Serve(resolver, "EnglishGerman.dict?phrase=horse"));
            Assert.Equal("", Serve(resolver, "EnglishGerman.dict?idx=14"));
            Assert.Equal("", Serve(resolver, "EnglishGerman.dict?sound=cat"));
            Assert.Equal("", Serve(resolver, "Missing.dict?idx=0"));
            // A phrase miss reports the phrase; any other miss reports the whole unescaped
            // request. idx=14 equals phraseCount, an unknown sound falls through to the article
            // path, and loaded never fires.
            Assert.Equal(new[] { "horse", "EnglishGerman.dict?idx=14", "EnglishGerman.dict?sound=cat", "Missing.dict?idx=0" }, missing);
        }
    }
}
