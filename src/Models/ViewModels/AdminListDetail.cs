/*
 * Carries a list's id and name for an admin list page.
 */
namespace JalsaVel.Models.ViewModels
{
    public class AdminListDetail
    {
        public int id { get; set; }
        public string name { get; set; }
        public AdminListDetail()
        {

        }
    }
}
