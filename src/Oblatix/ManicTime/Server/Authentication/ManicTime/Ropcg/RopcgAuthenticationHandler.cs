/*
 * Authenticates non-browser requests that carry a Bearer token and returns NoResult for browser
 * requests, leaving them to other schemes. HandleAuthenticateAsync parses the Authorization
 * header. CreateTicketAsync encrypts the token with TripleDesCipher and looks the result up in
 * UserCache, so the cache is keyed by encrypted tokens. A matching user without a LockSecret gets
 * a ticket with name and user-key claims under the OAuth scheme.
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using Oblatix.ManicTime.Server.Controllers.Api;
using Oblatix.ManicTime.Shared.Users.Caching;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg;

public class RopcgAuthenticationHandler : AuthenticationHandler<RopcgAuthenticationOptions>
{
    private readonly UserCache _userCache;

    public RopcgAuthenticationHandler(
        UserCache userCache,
        IOptionsMonitor<RopcgAuthenticationOptions> options,
        ILoggerFactory logger,
        UrlEncoder encoder)
        : base(options, logger, encoder)
    {
        _userCache = userCache;
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (!ApiHelper.IsNonBrowserRequest(Request))
        {
            return AuthenticateResult.NoResult();
        }

        var authorization = (string)Request.Headers[HeaderNames.Authorization];
        // Added on every non-browser attempt, whether it succeeds or fails;
        // RopcgResponseMiddleware looks for exactly this value before rewriting a 401 response.
        Response.Headers.Append(HeaderNames.WWWAuthenticate, RopcgContants.TokenTypes.Bearer);
        if (string.IsNullOrEmpty(authorization))
        {
            return AuthenticateResult.Fail("Authorization header is not present.");
        }

        if (!authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            return AuthenticateResult.Fail("Invalid authorization header.");
        }

        // The prefix check ignores case, and the rest is trimmed, so "bearer  abc " yields the
        // token "abc".
        var token = authorization.Substring("Bearer ".Length).Trim();
        if (string.IsNullOrEmpty(token))
        {
            return AuthenticateResult.Fail("Invalid token.");
        }

        var ticket = await CreateTicketAsync(token);
        if (ticket == null)
        {
            return AuthenticateResult.Fail("Invalid token.");
        }

        return AuthenticateResult.Success(ticket);
    }

    protected virtual async Task<AuthenticationTicket?> CreateTicketAsync(string token)
    {
        if (string.IsNullOrEmpty(token))
        {
            return null;
        }

        var encryptedToken = TripleDesCipher.Encrypt(token);
        var user = _userCache.GetByAccessToken(encryptedToken);

        if (user == default)
        {
            return null;
        }

        // A user with a LockSecret set is refused even when the token matches.
        if (user.LockSecret != null)
        {
            return null;
        }

        var claims = new List<Claim>
        {
            new(ClaimTypes.Name, user.Name),
            new(ClaimTypes.NameIdentifier, user.UserKey)
        };

        var identity = new ClaimsIdentity(claims, "Token");
        var ticket = new AuthenticationTicket(new ClaimsPrincipal(identity),
            new AuthenticationProperties
            {
                IsPersistent = false,
                AllowRefresh = false
            },
            ServerAuthenticationSchemes.OAuth);

        return await Task.FromResult(ticket);
    }
}
