/*
 * Plain organization record; with no constructor, name and image start null.
 */
using System;

namespace Ixvavo.Core.Models
{
    public class Organization
    {
        public int id;
        public string name;
        public DateTime creation_date;
        public Ixvavo.Core.Models.Image image;
    }
}
