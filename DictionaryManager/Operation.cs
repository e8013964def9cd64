using System;
using System.Collections.Generic;

namespace DictionaryManager
{
    /// <summary>
    /// A request to a registered dictionary. post() runs it on the caller's thread: it makes the
    /// dictionary current, raises the events of its kind and then operationCompletedHandler.
    /// </summary>
    public sealed class Operation
    {
        /// <summary>
        /// The code errorHandler gets when no dictionary is registered under the id.
        /// </summary>
        public const int DictionaryNotFound = 1;

        public event Action<Operation> operationCompletedHandler;
        public event Action<Operation, int> errorHandler;
        public event Action<Operation, TOCPage> TOCLoadedHandler;
        public event Action<IList<string>, IList<string>> variantsHandler;
        public event Action<Operation, uint> listPositionChangedHandler;
        public event Action<string> documentNotFoundHandler;
        public event Action<string> documentLaodedHandler;

        private readonly string url_;
        private readonly string dictId;
        private readonly string text;
        private readonly bool loadTOC;

        /// <summary>
        /// An operation on an article url, e.g. "EnglishGerman.dict?idx=3".
        /// </summary>
        public Operation(string url) : this(url, url.Split('?')[0], null, false)
        {
        }

        private Operation(string url, string dictId, string text, bool loadTOC)
        {
            this.url_ = url;
            this.dictId = dictId;
            this.text = text;
            this.loadTOC = loadTOC;
        }

        public static Operation crateLoadTOC(string dictId)
        {
            return new Operation(dictId, dictId, null, true);
        }

        /// <summary>
        /// Looks text up: variants, list position, then loaded or not found.
        /// </summary>
        public static Operation crateLoadPhraseDefinitionOperation(string dictId, string text)
        {
            return new Operation(dictId + "?phrase=" + Uri.EscapeDataString(text), dictId, text, false);
        }

        public static Operation crateLoadPhraseListDefinitionOperation(string dictId, string text)
        {
            return crateLoadPhraseDefinitionOperation(dictId, text);
        }

        public string url()
        {
            return url_;
        }

        public void post()
        {
            Dictionary d = Dictionary.find(dictId);
            if (d == null)
            {
                errorHandler?.Invoke(this, DictionaryNotFound);
                return;
            }
            d.makeCurrent();
            if (loadTOC)
            {
                TOCLoadedHandler?.Invoke(this, d.toc);
            }
            if (text != null)
            {
                List<uint> found = d.find_phrase(text);
                var phrases = new List<string>();
                var hrefs = new List<string>();
                foreach (uint index in found)
                {
                    phrases.Add(d.phrase(index));
                    hrefs.Add("?idx=" + index);
                }
                variantsHandler?.Invoke(phrases, hrefs);
                listPositionChangedHandler?.Invoke(this, d.position(text));
                if (found.Count > 0)
                    documentLaodedHandler?.Invoke(phrases[0]);
                else
                    documentNotFoundHandler?.Invoke(text);
            }
            operationCompletedHandler?.Invoke(this);
        }
    }
}
