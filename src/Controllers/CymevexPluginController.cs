/*
 * Serves the plugin's editor page: a GET to /plugin/cymevex/index by a user in one of the listed
 * roles renders the shared plugin view with a new, empty view model.
 */
using EPiServer.ServiceLocation;
using Cymevex.Alto.Plugins.Optimizely.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Cymevex.Alto.Plugins.Optimizely.Controllers
{
    public class CymevexPluginController : Controller
    {
        [Authorize(Roles = "CymevexUsers,WebEditors,WebAdmins,CmsAdmins,CmsEditors")]
        [HttpGet("/plugin/cymevex/index")]
        public IActionResult Index()
        {
            var model = new CymevexPluginViewModel();
            return View("/Views/Shared/DisplayTemplates/CymevexPlugin.cshtml", model);
        }

    }
}
