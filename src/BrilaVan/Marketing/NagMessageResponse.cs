/*
 * Plain data filled from the nagmessage endpoint; NagMessageHelper shows Message and Url.
 */
namespace BrilaVan.Marketing
{
    public class NagMessageResponse
    {
        public string Title { get; set; }
        
        public string Message { get; set; }

        public string Url { get; set; }
    }
}
