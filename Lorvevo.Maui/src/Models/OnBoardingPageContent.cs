/*
 * Content of one onboarding page: background, top and bottom icons, title, text and whether an OK
 * button shows.
 */
namespace Lorvevo.Models
{
    public class OnBoardingPageContent
    {
        public string BackgroundImage { get; set; }
        public string TopIconImage { get; set; }
        public string BottomIconImage { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public bool HasOkButton { get; set; }
    }
}
