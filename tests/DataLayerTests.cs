using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using EVLENO;
using EVLENO.Data;
using EVLENO.Rest;
using Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DataLayerTests : IDisposable
{
    readonly Microsoft.AspNetCore.Builder.WebApplication server;

    public DataLayerTests()
    {
        server = StartServer();
        User.CurrentSession = new Session();
    }

    public void Dispose()
    {
        server.StopAsync().Wait();
    }

    /// <summary>Starts a server stand-in on a free loopback port and points Client at it.</summary>
    public static Microsoft.AspNetCore.Builder.WebApplication StartServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Client.BaseUrl = "http://127.0.0.1:" + port;
        // Clearing the token keeps a session from an earlier test from being sent to the new
        // server.
        Client.SetAccessToken(null);
        return Stubs.Server.Start(Client.BaseUrl);
    }

    static async Task SignUp(string name)
    {
        Assert.True(await new User { username = name, email = name + "@correo.com", password = "clave" }.Register());
    }

    [Fact]
    public async Task AccountCalls()
    {
        await SignUp("ana");
        Assert.Equal("ana", (await User.Me()).username);
        // Registering a username that is already taken must throw.
        await Assert.ThrowsAsync<Exception>(() => new User { username = "ana", email = "otro@correo.com", password = "x" }.Register());

        Client.SetAccessToken(null);
        Assert.True(await User.Login("ana", "clave"));
        Assert.True(await User.CheckAccessToken());
        Assert.Equal("ana@correo.com", (await User.Me()).email);
        // The exception text is the server's own message.
        var refused = await Assert.ThrowsAsync<Exception>(() => User.Login("ana", "mala"));
        Assert.Equal("Usuario o contraseña incorrectos", refused.Message);

        // The reply body reports whether the email was known.
        Assert.Contains("true", (await User.ForgotPassword("ana@correo.com")).Content);
        Assert.Contains("false", (await User.ForgotPassword("nadie")).Content);

        Assert.True(await User.FacebookLogin("fb-token"));
        var me = await User.Me();
        me.username = "fbuser";
        Assert.Equal("fbuser", (await me.FacebookUpdate()).username);
        // A second Facebook login reuses the account, so the updated username persists.
        Assert.True(await User.FacebookLogin("fb-token"));
        Assert.Equal("fbuser", (await User.Me()).username);
    }

    [Fact]
    public async Task PlacesAndComments()
    {
        await SignUp("luis");
        var far = await new Place { name = "Museo lejano", latitude = 26, longitude = -80, accessible = 0 }.Save();
        var near = await new Place { name = "Café", description = "Rampa en la entrada", latitude = 25.78, longitude = -80.19, accessible = 1, has_ramp = 1, has_door = 1, need_toilet = 1 }.Save();

        var found = await Place.Find(new Place.Query { latitude = 25.78, longitude = -80.19 }, false, false);
        // Results come nearest first: the Café sits at the query point and the museum is farther
        // away.
        Assert.Equal(new[] { near.Id, far.Id }, found.Select(p => p.Id));
        // The text filter matches the description regardless of case, even from a point nearer the
        // museum.
        found = await Place.Find(new Place.Query { latitude = 26, longitude = -80, q = "rampa" }, false, false);
        Assert.Equal("Café", found.Single().name);

        var place = await Collection<Place>.FindById(near.Id, false, false);
        // has_ramp and has_door make two facilities; need_toilet is the one need.
        Assert.Equal(2, place.CountHas());
        Assert.Equal(1, place.CountNeed());
        Assert.Equal(1, await Place.CountAccessible(1));
        Assert.Equal(1, await Place.CountAccessible(0));
        // The user's own count of accessible places is 1, from the Café.
        Assert.Equal(1, (await User.Me()).accessible);

        await place.AddComment(new Comment { comment = "Primero" });
        var added = await place.AddComment(new Comment { comment = "Segundo" });
        Assert.Equal("luis", added.user.username);
        var comments = await place.Comments();
        // Comments come newest first, each with its author filled in.
        Assert.Equal(new[] { "Segundo", "Primero" }, comments.Select(c => c.comment));
        Assert.Equal("luis", comments[0].user.username);
    }

    [Fact]
    public async Task CommentSaveNewAndExisting()
    {
        await SignUp("eva");
        var place = await new Place { name = "Parque" }.Save();
        var comment = await new Comment { comment = "Bien", place_id = place.Id }.Save();
        Assert.Equal(place.Id, comment.place_id);
        comment.comment = "Muy bien";
        var saved = await comment.Save();
        // Saving a comment that already has an Id updates it instead of adding another, so the
        // place keeps a single comment.
        Assert.Equal(comment.Id, saved.Id);
        Assert.Equal("Muy bien", (await place.Comments()).Single().comment);
    }

    [Fact]
    public async Task LogAndUserSave()
    {
        await SignUp("rosa");
        var log = await new Log { log = "abierto" }.Save();
        Assert.Equal("abierto", (await Collection<Log>.Find(new Query(), false, false)).Single(l => l.Id == log.Id).log);

        var user = await User.Me();
        user.country = "Perú";
        user.picture = new EVLENO.Data.File("image", EVLENO.Rest.File.Mime.JPG, new byte[] { 1, 2, 3 });
        var saved = await user.Save();
        Assert.Equal("Perú", saved.country);
        // The uploaded picture is fetched from its returned URL and must match the bytes sent.
        Assert.Equal(new byte[] { 1, 2, 3 }, await new System.Net.Http.HttpClient().GetByteArrayAsync(saved.picture.Url));
        Assert.Equal("Perú", (await saved.Save()).country);
    }

    [Fact]
    public async Task ServerErrorsThrowWithTheServerMessage()
    {
        // With no session, a missing id gives the server's plain message.
        var error = await Assert.ThrowsAsync<Exception>(() => Collection<Place>.FindById("99", false, false));
        Assert.Equal("No existe", error.Message);
        error = await Assert.ThrowsAsync<Exception>(() => new Place { name = "Sin sesión" }.Save());
        Assert.Contains("Sesión no válida", error.Message);
        error = await Assert.ThrowsAsync<Exception>(() => new Comment { comment = "x", place_id = "1" }.Save());
        // A 401 on this call is reported in a different form, with the status code in the text.
        Assert.StartsWith("Exception: (401)", error.Message);
        Client.BaseUrl = "http://127.0.0.1:1";
        // An unreachable server does not throw here; the failure is returned in the response's
        // ErrorMessage.
        Assert.NotNull((await Client.Get("/me", null)).ErrorMessage);
    }

    [Fact]
    public void QueryString()
    {
        // A limit of 0 falls back to 25.
        Assert.Equal("?limit=25", new Query { Limit = 0 }.ToQueryString());
        var query = new Place.Query { latitude = 2.5, longitude = -1, Limit = 3 };
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // Spanish culture writes decimals with a comma; the expected dot shows that the numbers
        // are formatted without regard to culture.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("es-ES");
        try
        {
            Assert.Equal("?latitude=2.5&longitude=-1&limit=3", query.ToQueryString());
        }
        finally
        {
            // The culture is restored even if the assert fails, so later tests are not affected.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
        // A null q is left out of the query string.
        Assert.DoesNotContain("q=", query.ToQueryString());
        // Spaces become %20 and the ampersand becomes %26, so it cannot split the parameter.
        Assert.Contains("q=pan%20%26%20vino", new Place.Query { q = "pan & vino" }.ToQueryString());
    }

    [Fact]
    public void ResponseErrors()
    {
        var response = new Response { Content = "{\"error\": {\"code\": 401, \"message\": \"No\"}}" };
        Assert.Equal("No", response.GetErrorMessage());
        Assert.Equal(401, response.GetErrorCode());
        Assert.True(response.HasErrors());
        // An error given as plain text, not an object, yields no message.
        Assert.Null(new Response { Content = "{\"error\": \"texto\"}" }.GetErrorMessage());
        // Content that is not JSON gives error code 0 instead of throwing.
        Assert.Equal(0, new Response { Content = "no json" }.GetErrorCode());
        Assert.False(new Response().HasErrors());
        Assert.True(new Response { ErrorMessage = "sin red" }.HasErrors());
        // A transport ErrorMessage takes precedence over the content.
        Assert.Equal("sin red", new Response { ErrorMessage = "sin red", Content = "{}" }.GetErrorMessage());
        // The path is dotted, one segment for each level of nesting.
        Assert.Equal("ana", new Response { Content = "{\"user\": {\"username\": \"ana\"}}" }.GetString("user.username"));
    }

    [Fact]
    public void ObjectHelperProperties()
    {
        var properties = ObjectHelper.GetProperties(new Log { log = "x", Id = "4" });
        Assert.Equal("x", properties["log"]);
        Assert.Equal("4", properties["Id"]);
        // Log exposes exactly its log and Id properties.
        Assert.Equal(2, properties.Count);
        Assert.Equal("x", ObjectHelper.GetProperties<string>(new Log { log = "x" })["log"]);
        // The typed form expects every value to be of that type; Place has numeric properties such
        // as latitude, so the cast fails.
        Assert.Throws<InvalidCastException>(() => ObjectHelper.GetProperties<string>(new Place()));
    }
}
