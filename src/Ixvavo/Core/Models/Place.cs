/*
 * Place record with address fields, an image, a GPS coordinate, contents and underwater sites;
 * with no constructor, every reference field starts null.
 */
using System.Collections.Generic;

namespace Ixvavo.Core.Models
{
    public class Place
    {
        public int id;
        public string city, province, region, country;
        public Ixvavo.Core.Models.Image image;
        public GPSCoordinate gps_coordinate;
        public string email_user;
        public List<Content> contents;
        public List<UnderwaterSite> underwater_sites;

    }
}
