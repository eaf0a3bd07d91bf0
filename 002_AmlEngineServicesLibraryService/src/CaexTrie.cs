/*
 * Builds a character trie: each node maps the next character to a child, and Insert walks from the
 * node it is called on, creating missing children along the way.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;

namespace Aml.Engine.Services.LibraryService
{
    internal class CaexTrie
    {
        internal Dictionary<char, CaexTrie> Next;
        internal string Word { get; set; }

        internal CaexTrie()
        {
            Next = new();
        }

        // Inserts a word into the trie.
        internal void Insert(string w)
        {
            w = "$" + w;

            int l = w.Length;
            CaexTrie temp = this;

            for (int i = 0; i < l; i++)
            {
                if (!temp.Next.TryGetValue(w[i], out CaexTrie next))
                {
                    next = new CaexTrie();
                    temp.Next[w[i]] = next;
                }
                temp = next;
            }
            // The stored word keeps the '$' prefix, e.g. Insert("ab") walks '$', 'a', 'b' and
            // stores "$ab" on the last node.
            temp.Word = w;
        }
    }
}
