using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Core.android;
using EVLENO.Rest;
using Model;
using SkiaSharp;
using Stubs;
using Xunit;

/// <summary>Drives the app's activities on the device stand-in against a server stand-in.</summary>
public class AppTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so Client.BaseUrl already holds this
    /// server's address when Start passes it to the device as server_url.
    /// </summary>
    readonly Microsoft.AspNetCore.Builder.WebApplication server = DataLayerTests.StartServer();
    readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public AppTests()
    {
        // A fresh session is set before the device starts, so no token from an earlier test
        // decides whether the app opens Login or Main.
        User.CurrentSession = new Session();
        Start();
    }

    public void Dispose()
    {
        server.StopAsync().Wait();
    }

    /// <summary>
    /// Calling this again within one test acts as a restart of the app, reading whatever it stored
    /// in the same folder.
    /// </summary>
    void Start()
    {
        Device.Start(typeof(Login).Assembly, folder, new Dictionary<string, string> { { "server_url", Client.BaseUrl } });
    }

    /// <summary>
    /// The commands run in order and the screen is read right away, so this suits only steps whose
    /// effect shows without waiting.
    /// </summary>
    static string Run(params string[] commands)
    {
        foreach (var command in commands)
            Device.Execute(command);
        return Device.Screen();
    }

    /// <summary>
    /// Polls every 100 ms for at most 100 tries, about ten seconds, and then asserts, so a timeout
    /// fails with the last screen in the message.
    /// </summary>
    static string Until(string text)
    {
        for (int i = 0; i < 100 && !Device.Screen().Contains(text); i++)
            Thread.Sleep(100);
        string screen = Device.Screen();
        Assert.Contains(text, screen);
        return screen;
    }

    /// <summary>
    /// Each call overwrites the same photo.png with a blank PNG of the given size; only the
    /// dimensions matter to the image tests.
    /// </summary>
    string Photo(int width, int height)
    {
        string path = Path.Combine(folder, "photo.png");
        using (var bitmap = new SKBitmap(width, height))
        using (var stream = System.IO.File.Create(path))
            bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
        return path;
    }

    /// <summary>
    /// Registers through the data layer rather than the UI, then signs in through the Login screen
    /// and waits for Main.
    /// </summary>
    static void SignIn()
    {
        new User { username = "ana", country = "Perú", email = "ana@correo.com", password = "clave" }.Register().Wait();
        Run("click BtnLogin", "type email ana@correo.com", "type password clave", "click login_search");
        Until("== Main");
    }

    /// <summary>
    /// Longitude is fixed at -80.19, so distance from a GPS fix at that longitude depends on
    /// latitude alone, and the order of places can be set by latitude.
    /// </summary>
    static Place AddPlace(string name, double latitude, int accessible)
    {
        return new Place { name = name, description = "Entrada " + name, latitude = latitude, longitude = -80.19, accessible = accessible }.Save().Result;
    }

    [Fact]
    public void StartOpensLoginOrTheStoredSession()
    {
        Assert.StartsWith("== Login", Device.Screen());
        // A stored token that the server does not accept must send the app back to Login and
        // remove the token, as the next two asserts check.
        SessionHelper.SetAccessToken(new Android.Content.Context(), "refused");
        Start();
        Assert.StartsWith("== Login", Device.Screen());
        Assert.Null(SessionHelper.GetAccessToken(new Android.Content.Context()));
        SignIn();
        // After a real sign-in, restarting opens Main straight away from the stored session.
        Start();
        Until("== Main");
    }

    [Fact]
    public void SignInChecksAndOpensMain()
    {
        new User { username = "ana", email = "ana@correo.com", password = "clave" }.Register().Wait();
        // Local checks run before any request: the email is checked first, then the password, each
        // with its own toast.
        Assert.Contains("toast: Por favor ingrese su correo", Run("click BtnLogin", "click login_search"));
        Assert.Contains("toast: Por favor ingrese su contraseña", Run("type email ana@correo.com", "click login_search"));
        Run("type password mala", "click login_search");
        // A wrong password goes to the server, so its toast arrives later and is awaited.
        Until("toast: Usuario o contraseña incorrectos");
        Run("type password clave", "click login_search");
        Until("== Main");
    }

    [Fact]
    public void RegisterWithPhoto()
    {
        Run("click BtnRegister");
        Assert.Contains("nombre de usuario", Run("click register_save"));
        Assert.Contains("ingrese un país", Run("type username_edit ana", "click register_save"));
        Assert.Contains("email válido", Run("type country_edit Perú", "type email ana@", "click register_save"));
        Assert.Contains("ingrese una contraseña", Run("type email ana@correo.com", "click register_save"));
        Assert.Contains("con coincide", Run("type password clave", "type retype_password_edit otra", "click register_save"));
        Assert.Contains("seleccione una foto", Run("type retype_password_edit clave", "click register_save"));
        // Choosing a photo opens a source menu whose second row is the gallery; pick 0 below
        // chooses the first row.
        Assert.Contains("[1] Text1 TextView \"Galería\"", Run("click choose_photo"));
        Assert.Contains("ProfilePic.jpg", Run("pick 0", "photo " + Photo(1600, 1200)));
        Run("click register_save");
        Until("== Main");
        Run("click BtnProfile");
        // The 1600x1200 photo is expected to show on the profile as a 600x600 square.
        Until("/files/0 (600x600)");
    }

    [Fact]
    public void NearbyPlacesWithCounts()
    {
        SignIn();
        AddPlace("Lejos", 26.5, 0);
        AddPlace("Cerca", 25.79, 1);
        AddPlace("Medio", 26, 0);
        // From 25.78 the distances order the places Cerca (25.79), Medio (26), Lejos (26.5), so
        // Lejos is row 2.
        Run("click BtnPlaces", "gps 25.78 -80.19");
        Until("[2] coordinate_name TextView \"Lejos\"");
        string screen = Until("\"Local accesible\"");
        Assert.Contains("\"Locales no accesibles\"", screen);
        Assert.True(screen.IndexOf("Cerca") < screen.IndexOf("Medio"));
        // A new fix at 27 makes Lejos the nearest, so it moves to row 0.
        Run("gps 27 -80.19");
        Until("[0] coordinate_name TextView \"Lejos\"");
        Assert.Contains("toast: No se ha podido optener la ubicación", Run("gps off"));
        Until("[0] coordinate_name TextView \"Cerca\"");
        // Row 2 is Lejos again in the order from the 25.78 fix, and its detail screen shows its
        // name.
        Run("row List 2");
        Until("coordinate_name TextView \"Lejos\"");
        // Client.BaseUrl is static, so this reaches the app as well; reopening the list must then
        // show the connection error as a toast.
        Client.BaseUrl = "http://127.0.0.1:1";
        Run("back", "click BtnPlaces");
        Until("toast: Connection refused (127.0.0.1:1)");
    }

    [Fact]
    public void SearchByText()
    {
        SignIn();
        AddPlace("Museo", 25.8, 0);
        AddPlace("Café", 25.9, 1);
        Run("click BtnSearch", "type TxtContent museo");
        Until("[0] coordinate_name TextView \"Museo\"");
        Assert.DoesNotContain("Café", Device.Screen());
        Run("row List 0");
        Until("TxtContent TextView \"Entrada Museo\"");
    }

    [Fact]
    public void AddPlaceOnTheMap()
    {
        SignIn();
        Assert.Contains("BtnContinue Button \"Continuar\" (gone)", Run("click BtnAdd"));
        Until("TxtNoAccessibleLabel TextView \"Locales no accesibles\"");
        // The second tap replaces the first marker, so only one position is listed.
        Assert.Contains("markers=25.7,-80.1\n", Run("tap 25.9 -80.2", "tap 25.7 -80.1"));
        Assert.Contains("toast: Por favor ingrese el nombre", Run("click BtnContinue", "click BtnSave"));
        Run("type place_name Biblioteca", "click accessible", "click has_ramp", "click need_door", "click BtnSave");
        // Only has_ramp counts as a facility here, so the detail reads 1 of 5.
        Until("TxtHas TextView \"Tiene 1 de 5 facilidades\"");
        Assert.Contains("image=icon_wheelchair", Device.Screen());
        // The saved place must carry the tapped position, not the first one.
        var place = EVLENO.Data.Collection<Place>.Find(new Place.Query(), false, false).Result[0];
        Assert.Equal(new[] { 25.7, -80.1 }, new[] { place.latitude, place.longitude });
        Run("back");
        Assert.StartsWith("== Main", Device.Screen());
        Client.BaseUrl = "http://127.0.0.1:1";
        Run("click BtnAdd");
        Until("toast: Connection refused (127.0.0.1:1)");
    }

    [Fact]
    public void PlaceDetailsAndComments()
    {
        var picture = new EVLENO.Data.File("image", EVLENO.Rest.File.Mime.JPG, System.IO.File.ReadAllBytes(Photo(40, 30)));
        new User { username = "beto", email = "beto@correo.com", password = "clave", picture = picture }.Register().Wait();
        var place = AddPlace("Teatro", 25.78, 1);
        place.AddComment(new Comment { comment = "Primero" }).Wait();
        SignIn();
        Run("gps 25.78 -80.19", "row List 0", "click BtnComments");
        // Comments load asynchronously; a comment from a user with a picture shows an image URL.
        Until("[0] comment_picture ImageView image=http");
        Assert.Contains("[0] coordinate_name TextView \"beto\"", Device.Screen());
        Assert.Contains("toast: Por favor ingrese su comentario", Run("click comment_publish"));
        Run("type comment_content Segundo", "click comment_publish");
        Until("[0] comment_content TextView \"Segundo\"");
        // The newest comment is first, and its author has no picture.
        Assert.Contains("[0] comment_picture ImageView image=none", Device.Screen());
        // Hiding the comments keeps both rows but marks the list gone; a second toggle shows them
        // again.
        Assert.Contains("comment_list ListView 2 rows (gone)", Run("click toggle_comments"));
        Assert.Contains("\"Ocultar comentarios\"", Run("click toggle_comments"));
        Client.BaseUrl = "http://127.0.0.1:1";
        Run("back", "click BtnComments");
        Until("toast: Connection refused (127.0.0.1:1)");
    }

    [Fact]
    public void ProfileEditAndLogout()
    {
        SignIn();
        AddPlace("Banco", 25.78, 0);
        Run("click BtnProfile");
        Until("TxtNoAccessibleCount TextView \"1\"");
        Assert.Contains("user_form_email EditText \"ana@correo.com\"", Run("click BtnEdit"));
        Assert.Contains("email válido", Run("type user_form_email malo", "click BtnSave"));
        // The first email is rejected locally; then a valid email, a new username and a 200x300
        // photo from the second source are set.
        Run("type user_form_email ana@correo.com", "type user_form_username anita", "click BtnPicture", "pick 1", "photo " + Photo(200, 300));
        Run("click BtnSave");
        Until("toast: Su perfil ha sido actualizado");
        Until("TxtContent TextView \"anita\"");
        // The 200x300 photo is expected back as a 200x200 square, cropped to its shorter side.
        Until("/files/0 (200x200)");
        Client.BaseUrl = "http://127.0.0.1:1";
        Run("click BtnProfile");
        Until("toast: Connection refused (127.0.0.1:1)");
        // Logging out must also clear the stored session, so the restart below opens Login.
        Assert.StartsWith("== Login", Run("click BtnLogout"));
        Start();
        Assert.StartsWith("== Login", Device.Screen());
    }

    [Fact]
    public void Help()
    {
        SignIn();
        Assert.Contains("Toque un local para ver sus detalles", Run("click BtnHelp"));
    }

    [Fact]
    public void ImageHelperSamplesAndCropsSquare()
    {
        using (var bitmap = ImageHelper.GetResizedBitmap(Photo(1300, 2500), 300, 300))
        {
            // The 1300x2500 photo comes back at a quarter of each side, 325x625, which still
            // covers the 300x300 target.
            Assert.Equal(new[] { 325, 625 }, new[] { bitmap.Width, bitmap.Height });
            using (var square = ImageHelper.CropSquare(bitmap))
                Assert.Equal(new[] { 325, 325 }, new[] { square.Width, square.Height });
        }
        // A 400x300 photo is already close to the target, so its width stays 400.
        using (var small = ImageHelper.GetResizedBitmap(Photo(400, 300), 300, 300))
            Assert.Equal(400, small.Width);
    }
}
