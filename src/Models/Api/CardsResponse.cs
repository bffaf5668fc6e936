/*
 * Bundles card categories and cards as plain lists, with no XML mapping.
 */
using System.Collections.Generic;

namespace Torrivan.Models.Api
{
    public class CardsResponse
    {
        public List<CardCategoryData> CardCategories { get; set; }
        public List<CardData> Cards { get; set; }
    }
}
