/*
 * Scheme options for the token handler; they add nothing to the base class.
 */
using Microsoft.AspNetCore.Authentication;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg;

public class RopcgAuthenticationOptions : AuthenticationSchemeOptions
{
}
