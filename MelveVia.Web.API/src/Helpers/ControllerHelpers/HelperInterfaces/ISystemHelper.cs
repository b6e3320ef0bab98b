/*
 * Declares lookup of help links and of product settings, which are built from the caller's request
 * scheme and host.
 */
using MelveVia.Web.API.Models.System;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

public interface ISystemHelper
{
    Task<ProductSettingsModel> GetProductSettings(string requestScheme, string requestHost);
    
    Task<GetHelpLinksResponse> GetHelpLinks();
}
