/*
 * A numbered itinerary stop with model-space coordinates and one slot per content kind. The
 * constructor sets -1 for id, order and coordinates and creates an empty object for each of the
 * six content slots, so none starts null.
 */
namespace Ixvavo.Core.Models
{
    public class ItineraryPOI
    {
        public int id;
        public int order_poi;

        public float x_model_coordinate, y_model_coordinate, z_model_coordinate;
        public SketchNote sketch_note;
        public TextualNote textual_note;
        public Photo photo;
        public Image image;
        public Content3D content_3D;
        public Generic generic;

        public ItineraryPOI()
        {
            id = -1;
            order_poi = -1;
            x_model_coordinate = -1;
            y_model_coordinate = -1;
            z_model_coordinate = -1;
            sketch_note = new SketchNote();
            textual_note = new TextualNote();
            photo = new Photo();
            generic = new Generic();
            image = new Image();
            content_3D = new Content3D();
        }
    }
}
