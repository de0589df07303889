/*
 * Renders the Index view, which the default route serves at the site root.
 */
using Microsoft.AspNetCore.Mvc;

namespace KenodGridWithOData.Controllers
{
    public class HomeController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }
    }
}
