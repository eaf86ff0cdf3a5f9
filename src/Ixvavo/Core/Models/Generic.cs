/*
 * A generic content entry. The constructor sets id to -1 and the timestamp to DateTime.MinValue,
 * and gives an empty type and an empty contents list.
 */
using System;
using System.Collections.Generic;

namespace Ixvavo.Core.Models
{
    public class Generic
    {
        public int id;
        public DateTime timestamp;
        public string type;
        public List<Content> contents;

        public Generic() {
            id = -1;
            timestamp = new DateTime();
            type = "";
            contents = new List<Content>();
        }
    }
}
