/*
 * End-to-end tests that drive the running app through its text screen as a user would: sign-in,
 * scanning, city search, ICC activation, top-ups, the About screen and sign-out, plus failures of
 * the service. Each test makes its own Person, which starts the app against a local service, and
 * disposes it at the end. Most tests first sign in through Person.SignIn, then tap and type by the
 * labels shown and wait for the expected text. Some tests also check results outside the screen:
 * the local Realm store of users, what the app opened, and direct calls to the service models.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using BriroVex.Models;
using Realms;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;
using ZXing;

namespace BriroVex.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Reads every User in the default-configured Realm, so tests can count how many signed-in
        /// users are kept after sign-in and sign-out.
        /// </summary>
        private static IQueryable<User> StoredUsers() => Realm.GetInstance(new RealmConfiguration()).All<User>();

        /// <summary>
        /// Pulls the city rows out of a screen frame: a line like "[7] Jalisco | Zapopan | 33"
        /// gives "Jalisco | Zapopan | 33". Multiline makes ^ and $ match at each line.
        /// </summary>
        private static string[] Rows(string frame) =>
            Regex.Matches(frame, @"^\[\d+\] (.+ \| .+ \| \d+)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public async System.Threading.Tasks.Task SignIn()
        {
            using var person = new Person();
            person.Tap("<Iniciar sesion>");
            person.Answer("Por favor ingresa tu correo");

            person.Type("Correo electronico", "ana.lopez@recargas.example");
            person.Type("Contraseña", "mal");
            person.Tap("<Iniciar sesion>");
            person.Answer("Correo o contraseña incorrectos");

            person.Type("Contraseña", "ana123");
            person.Tap("<Iniciar sesion>");
            person.Answer("Bienvenido de nuevo Ana López");
            // The tab line marks the current tab with an asterisk, so this checks that the shell
            // opens on the activation tab.
            Assert.Contains("Tabs:  [1] Activacion *", person.Wait("==== Activacion ICC"));
            // Calls the service directly, outside the screen, to confirm that the same credentials
            // are valid there too.
            Assert.True((await User.LogIn("ana.lopez@recargas.example", "ana123")).IsValidUser);
            // Single throws on zero or several users, so exactly one stored user must remain after
            // sign-in.
            Assert.Equal("ana.lopez@recargas.example", StoredUsers().Single().Email);
        }

        [Fact]
        public void StartWithStoredUserOpensShell()
        {
            using var person = new Person();
            person.SignIn();
            // Restarting with a user already stored must skip the sign-in screen and go straight
            // to the tabs.
            person.Start();
            Assert.Contains("Tabs:", person.Wait("==== Activacion ICC"));
        }

        [Fact]
        public void PasswordRecoveryOpensAddress()
        {
            using var person = new Person();
            person.Tap("Olvidaste tu contraseña");
            // Opened collects console output, where the launcher writes the address it opens.
            Assert.Contains("Opening http://www.recargas.example/es-MX/Users/PasswordForgotten", person.Opened.ToString());
        }

        [Fact]
        public void ScanReadsOnlyCode128()
        {
            using var person = new Person();
            person.SignIn();
            // The camera image is a PNG of the ICC as a barcode; the path climbs from the test
            // output folder to the stubs folder.
            Environment.SetEnvironmentVariable("BRIROVEX_CAMERA", Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/icc-8952020019012345671F.png"));
            person.Tap("<Escanear ICC>");
            person.Wait("Ej. 1234567890123456789F: " + Person.Icc);

            // Encodes the same ICC as a QR code. Scanning it must not fill the field, so the
            // earlier "typed" text must survive.
            var qr = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = { Width = 300, Height = 300 } }.Write(Person.Icc);
            var qrFrame = Path.GetTempFileName();
            Image.LoadPixelData<Bgra32>(qr.Pixels, qr.Width, qr.Height).SaveAsPng(qrFrame);
            Environment.SetEnvironmentVariable("BRIROVEX_CAMERA", qrFrame);
            person.Type("Ej. 1234567890123456789F", "typed");
            person.Tap("<Escanear ICC>");
            person.Wait("Escanea ICC");
            // Gives the scanner time to read the QR image; the scan screen must still be showing
            // afterwards, so nothing was accepted.
            Thread.Sleep(1500);
            Assert.Contains("==== Escanea el codigo de barras", person.Screen.Frame());
            // Leaves the scan screen with "b"; the field must still read "typed".
            person.Screen.Enter("b");
            person.Wait("Ej. 1234567890123456789F: typed");
        }

        [Fact]
        public void SelectCity()
        {
            using var person = new Person();
            person.SignIn();
            person.Tap("<Seleccionar lada>");
            var rows = Rows(person.Wait("Zapopan"));
            // The unfiltered list has 40 rows. The first five show the sort order: by state, then
            // by city.
            Assert.Equal(40, rows.Length);
            Assert.Equal(new[] { "Aguascalientes | Aguascalientes | 449", "Baja California | Ensenada | 646", "Baja California | Mexicali | 686",
                                 "Baja California | Tijuana | 664", "Baja California Sur | La Paz | 612" }, rows.Take(5));

            // Filters mix case and accents ("jAL", "LEÓN") or are a lada; each gives an exact row
            // count.
            foreach (var (filter, expected) in new[] { ("jAL", 3), ("LEÓN", 3), ("322", 1) })
            {
                person.Type("Busca por estado, ciudad o lada", filter);
                var clock = DateTime.Now;
                // The list refreshes after typing, so this polls for up to five seconds until
                // every row contains the filter. An empty row list also ends the loop, and the
                // count assertion then catches it.
                while (!(rows = Rows(person.Screen.Frame())).All(row => row.Contains(filter, StringComparison.CurrentCultureIgnoreCase))
                       && DateTime.Now - clock < TimeSpan.FromSeconds(5))
                    Thread.Sleep(100);
                Assert.Equal(expected, rows.Length);
            }

            person.Type("Busca por estado, ciudad o lada", "cabo");
            person.Tap("San José del Cabo");
            // Choosing a city fills three lines on the activation screen: state, city and lada.
            Assert.Contains("Estado: Baja California Sur" + Environment.NewLine + "Ciudad: San José del Cabo" + Environment.NewLine + "Lada: 624",
                            person.Wait("==== Activacion ICC"));
        }

        [Fact]
        public void ActivateIcc()
        {
            using var person = new Person();
            person.SignIn();
            person.Type("Ej. 1234567890123456789F", Person.Icc);
            // Activating without a city must be refused before anything else.
            person.Tap("<Activar ICC>");
            person.Answer("Selecciona la lada");

            // An ICC the service does not know gives an alert that names it.
            person.Type("Ej. 1234567890123456789F", "8952020019999999999F");
            person.PickCity("zapopan", "Zapopan");
            person.Tap("<Activar ICC>");
            person.Answer("El ICC 8952020019999999999F no existe");

            person.Activate();
        }

        [Fact]
        public void TopUpActivatedLine()
        {
            using var person = new Person();
            person.SignIn();
            person.Activate();
            person.Tap("<Hacer recarga>");
            // A successful top-up empties the ICC and lada fields, which shows as blank values
            // before each line break.
            person.Answer("Activacion exitosa");
            Assert.Contains("Ej. 1234567890123456789F: " + Environment.NewLine, person.Wait("Lada: " + Environment.NewLine));

            // Activating and topping up the same ICC a second time must be refused as already
            // topped up.
            person.Activate();
            person.Tap("<Hacer recarga>");
            person.Answer("ya fue recargada");
            person.Wait("<Hacer recarga>");
        }

        [Fact]
        public void CleanFields()
        {
            using var person = new Person();
            person.SignIn();
            person.Type("Ej. 1234567890123456789F", Person.Icc);
            person.PickCity("zapopan", "Zapopan");
            // Clearing leaves both the ICC field and the lada empty.
            person.Tap("<Limpiar campos>");
            Assert.Contains("Ej. 1234567890123456789F: " + Environment.NewLine, person.Wait("Lada: " + Environment.NewLine));
        }

        [Fact]
        public void TopUpPhoneNumber()
        {
            using var person = new Person();
            person.SignIn();
            person.Tap("Recarga");
            // Three inputs in order: too short, a number not belonging to the company, and a valid
            // one. After success the field is empty.
            foreach (var (phone, answer) in new[] { ("55123", "El telefono no es valido"), ("5599999999", "El numero 5599999999 no es de la compañia"), ("5512345678", "Activacion exitosa") })
            {
                person.Type("Escribe aqui el numero", phone);
                person.Tap("<Recargar numero>");
                person.Answer(answer);
            }
            person.Wait("Escribe aqui el numero sin espacios: " + Environment.NewLine);
        }

        [Fact]
        public void About()
        {
            using var person = new Person();
            person.SignIn();
            person.Tap("Acerca de");
            var frame = person.Wait("Sesion iniciada como Ana López (ana.lopez@recargas.example)");
            // The About screen shows a version in the form major.minor.
            Assert.Matches(@"BRIROVEX v\d+\.\d+", frame);
            person.Tap("<Mandar correo>");
            Assert.Contains("Opening mailto:soporte@recargas.example?subject=Email desde BriroVex app", person.Opened.ToString());
        }

        [Fact]
        public void CloseSession()
        {
            using var person = new Person();
            person.SignIn();
            person.Tap("Acerca de");
            person.Tap("<Cerrar sesion>");
            person.Answer("Se cerro la sesion correctamente");
            person.Wait("==== Iniciar sesion");
            // Signing out must remove the stored user, and signing in again must still work.
            Assert.Empty(StoredUsers());
            person.SignIn();
        }

        [Fact]
        public void ServiceDown()
        {
            using var person = new Person();
            person.SignIn();
            // With the service stopped, sign-out fails, the app stays on About and keeps the
            // stored user.
            person.Service.Stop();
            person.Tap("Acerca de");
            person.Tap("<Cerrar sesion>");
            person.Answer("No se pudo cerrar la sesion");
            person.Wait("==== Acerca de");
            Assert.Single(StoredUsers());

            // Points the app at a new, empty data folder inside the old one, so the restart shows
            // sign-in. Dispose deletes it with the rest.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Environment.GetEnvironmentVariable("XDG_DATA_HOME") + "/fresh");
            person.Start();
            person.Type("Correo electronico", "ana.lopez@recargas.example");
            person.Type("Contraseña", "ana123");
            person.Tap("<Iniciar sesion>");
            var alert = person.Wait("Error: Call failed.");
            // The error alert must not reveal the host and port of the service.
            Assert.DoesNotContain(new Uri(person.ServiceUrl).Authority, alert);

            person.Screen.Enter(string.Empty);
            // Listens on the service's address in its place and answers the first call with the
            // JSON body null. The app must then show its generic error.
            using var nullService = new System.Net.HttpListener { Prefixes = { person.ServiceUrl } };
            nullService.Start();
            _ = nullService.GetContextAsync().ContinueWith(call => { call.Result.Response.OutputStream.Write("null"u8); call.Result.Response.Close(); });
            person.Tap("<Iniciar sesion>");
            person.Answer("Ocurrio un error, por favor intenta mas tarde");
        }

        [Fact]
        public async System.Threading.Tasks.Task ActivationPollsUntilDone()
        {
            // The service takes 20 seconds to process, so the app must keep polling while the
            // activation is pending.
            using var person = new Person(processingSeconds: 20);
            person.SignIn();
            Assert.True((await ICC.StoreActivation(3, Person.Icc)).ActivationPending);
            person.Type("Ej. 1234567890123456789F", Person.Icc);
            person.PickCity("zapopan", "Zapopan");
            person.Tap("<Activar ICC>");
            Thread.Sleep(3000);
            // After three seconds the screen shows a Procesando line that begins with "4:".
            Assert.Contains("Procesando: 4:", person.Screen.Frame());
            // Waits up to 40 seconds, longer than the 20-second processing time.
            person.Answer("el numero nuevo es 33", 40);
            person.Wait("<Hacer recarga>");
        }
    }
}
