/*
 * Plain data filled by SystemServiceHelper.GetComingSoonRest from the JSON reply of the "soon"
 * endpoint.
 */
using System;

namespace BrilaVan.Marketing
{
    public class ComingSoonResponse
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public DateTime ExpiryDate { get; set; }

        public byte[] Image { get; set; }
    }
}
