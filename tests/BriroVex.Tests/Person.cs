/*
 * Starts the app the way the phone does and drives it through its text screen. Each instance first
 * takes a free loopback port and starts the service there. It then points the app at that service
 * and at a temporary data folder through environment variables, and starts the app. Tests find a
 * control by its shown label, read the number in brackets before it, and enter that number with
 * optional text. Waiting polls the screen frame until the expected text appears. Dispose stops the
 * service and deletes the data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using BriroVex.Stubs;
using BriroVex.Stubs.Server;
using Xunit;

namespace BriroVex.Tests
{
    /// <summary>
    /// A person with the phone: the app started as the phone starts it, against the service
    /// stand-in on a free loopback port, its data in a folder of its own.
    /// </summary>
    public sealed class Person : IDisposable
    {
        public const string Icc = "8952020019012345671F";
        /// <summary>
        /// Each person gets its own temporary folder, so stored users do not leak between tests.
        /// </summary>
        private readonly string dataFolder = Directory.CreateTempSubdirectory("brirovex").FullName;

        public Person(double processingSeconds = 0)
        {
            // Port 0 makes the system pick a free port; the listener is stopped right away so the
            // service can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ServiceUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/API/V2/";
            listener.Stop();
            Service = new Service(ServiceUrl, TimeSpan.FromSeconds(processingSeconds));
            Service.Start();

            // Set before Start, so the app launched next uses this folder and this service
            // address.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            Environment.SetEnvironmentVariable("BRIROVEX_API_URL", ServiceUrl);
            // Captures console output, which is where opened addresses are written.
            Console.SetOut(Opened);
            Screen.Current.Output = TextWriter.Null;
            Start();
        }

        public Service Service { get; }
        public string ServiceUrl { get; }
        public Screen Screen { get; private set; }

        /// <summary>What the phone opened (Launcher.OpenAsync writes it out).</summary>
        public StringWriter Opened { get; } = new StringWriter();

        public void Start()
        {
            // Each Start launches the app again and replaces the screen the other methods use.
            Screen = Phone.Start();
        }

        /// <summary>Waits until the screen shows text, and gives the screen.</summary>
        public string Wait(string text, int seconds = 10)
        {
            // Polls every 100 ms. Past the limit it throws with the last frame, so a failing test
            // shows what was on screen.
            var clock = Stopwatch.StartNew();
            string frame;
            while (!(frame = Screen.Frame()).Contains(text))
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException($"\"{text}\" not shown; the screen shows:\n{frame}");
                Thread.Sleep(100);
            }
            return frame;
        }

        /// <summary>Reads the alert that says message, and presses Enter.</summary>
        public void Answer(string message, int seconds = 10)
        {
            // Alerts show an [Enter] hint; the message must appear with it before Enter dismisses
            // the alert.
            Assert.Contains("[Enter]", Wait(message, seconds));
            Screen.Enter(string.Empty);
        }

        public void Tap(string shown)
        {
            Screen.Enter(Number(shown));
        }

        public void Type(string shown, string text)
        {
            // Typing into a field is its number, a space, then the text.
            Screen.Enter(Number(shown) + " " + text);
        }

        private string Number(string shown)
        {
            var frame = Wait(shown);
            // Finds the bracketed number nearest before the label on the same line: "[3] Correo
            // electronico:" gives "3". If no bracket comes before the label, the result is an
            // empty string.
            return Regex.Match(frame, @"\[(\d+)\] [^\[\n]*?" + Regex.Escape(shown)).Groups[1].Value;
        }

        public void SignIn()
        {
            Type("Correo electronico", "ana.lopez@recargas.example");
            Type("Contraseña", "ana123");
            Tap("<Iniciar sesion>");
            Answer("Bienvenido de nuevo Ana López");
            Wait("Tabs:");
        }

        public void PickCity(string filter, string row)
        {
            Tap("<Seleccionar lada>");
            Type("Busca por estado, ciudad o lada", filter);
            Tap(row);
            Wait("==== Activacion ICC");
        }

        /// <summary>Activates the ICC in Zapopan (lada 33) until it can be topped up.</summary>
        public void Activate(string icc = Icc)
        {
            Type("Ej. 1234567890123456789F", icc);
            PickCity("zapopan", "Zapopan");
            Tap("<Activar ICC>");
            Answer("el numero nuevo es 33");
            Wait("<Hacer recarga>");
        }

        public void Dispose()
        {
            // Recursive delete also removes any subfolder a test created, such as the fresh data
            // folder.
            Service.Stop();
            Directory.Delete(dataFolder, true);
        }
    }
}
