/*
 * Serves the token endpoint at RopcgOptions.TokenPath and passes every other path on to the next
 * middleware. A form POST with grant_type=password, a username and a password is checked against
 * the user database. On success, the user's stored token, kept encrypted with TripleDesCipher, is
 * decrypted and returned as JSON. The client then sends it as a Bearer header that
 * RopcgAuthenticationHandler checks. Each failure returns 400 with a code from
 * RopcgContants.Errors, and every reply carries WWW-Authenticate: Bearer.
 */
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Profiling;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg;

public class RopcgMiddleware
{
    private readonly RequestDelegate _next;
    private readonly RopcgOptions _options;

    public RopcgMiddleware(
        RequestDelegate next,
        IOptions<RopcgOptions> options)
    {
        _next = next;
        _options = options.Value;
    }

    public async Task Invoke(
        HttpContext context,
        IUserDatabase userDatabase,
        PasswordHasher passwordHasher)
    {
        // The path comparison is ordinal, so its case must match TokenPath exactly.
        if (!context.Request.Path.Equals(_options.TokenPath, StringComparison.Ordinal))
        {
            await _next(context);
            return;
        }

        // HasFormContentType is checked before Request.Form is read, because reading the form of a
        // body that is not a form throws.
        if (!context.Request.Method.Equals("POST") ||
            !context.Request.HasFormContentType)
        {
            await WriteResponseAsync(context, 400, new RopcgResponse { Error = RopcgContants.Errors.InvalidRequest },
                CancellationToken.None);
            return;
        }

        // A missing grant_type compares as unequal and so gets unsupported_grant_type, not
        // invalid_request.
        if (context.Request.Form[RopcgContants.Parameters.GrantType] != RopcgContants.GrantTypes.Password)
        {
            await WriteResponseAsync(context, 400, new RopcgResponse { Error = RopcgContants.Errors.UnsupportedGrantType },
                CancellationToken.None);
            return;
        }

        var username = (string?)context.Request.Form["username"];
        var password = (string?)context.Request.Form["password"];
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            await WriteResponseAsync(context, 400, new RopcgResponse { Error = RopcgContants.Errors.InvalidRequest },
                CancellationToken.None);
            return;
        }

        var (authenticated, response) = await TryAuthenticateAsync(username, password, userDatabase, passwordHasher,
            CancellationToken.None);
        // An unknown user, a locked user, a wrong password and a user with no stored token all
        // produce the same invalid_grant, so the client cannot tell them apart.
        if (!authenticated)
        {
            await WriteResponseAsync(context, 400, new RopcgResponse { Error = RopcgContants.Errors.InvalidGrant },
                CancellationToken.None);
            return;
        }

        await WriteResponseAsync(context, 200, new RopcgResponse { Token = response }, CancellationToken.None);
    }

    private async Task<Tuple<bool, string?>> TryAuthenticateAsync(
        string username,
        string password,
        IUserDatabase userDatabase,
        PasswordHasher passwordHasher,
        CancellationToken cancellationToken)
    {
        // The failure result returned by every early exit below.
        var response = Tuple.Create(false, (string?)null);

        var users = await userDatabase.GetAsync(
            UserDatabaseQuery.All
                .WithUserTypeAndKey("ManicTime", username.ToLower()),
            cancellationToken);

        // SingleOrDefault throws if more than one user matches the type and key.
        var user = users
            .SingleOrDefault();

        if (user == default)
        {
            return response;
        }

        if (user.LockSecret != null)
        {
            return response;
        }

        if (!passwordHasher.VerifyHashedPassword(user.Password, password))
        {
            return response;
        }

        if (string.IsNullOrEmpty(user.Token))
        {
            return response;
        }

        // The plain token is returned; the handler encrypts incoming tokens again to find this
        // user in the cache.
        var token = TripleDesCipher.Decrypt(user.Token);

        return Tuple.Create(true, (string?)token);
    }

    private async Task WriteResponseAsync(
        HttpContext context,
        int statusCode,
        object response,
        CancellationToken cancellationToken)
    {
        using (Profiler.Task($"{nameof(RopcgMiddleware)}.WriteResponse"))
        {
            // Sent on errors as well as on success, so RopcgResponseMiddleware matches these
            // responses too.
            context.Response.Headers.Append(HeaderNames.WWWAuthenticate, RopcgContants.TokenTypes.Bearer);
            context.Response.Headers.Append(HeaderNames.ContentType, MediaTypes.ApplicationJson);
            context.Response.StatusCode = statusCode;

            await context.Response.WriteAsync(JsonConvert.SerializeObject(response,
                    new JsonSerializerSettings { Formatting = Formatting.Indented }),
                cancellationToken);
        }
    }
}
