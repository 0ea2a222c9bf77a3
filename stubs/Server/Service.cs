// Stand-in for the service the app calls at Settings.BaseURL, which can't be reached from here: the
// six POST calls the app makes, JSON in and out, answered from the data files beside this program
// (Data/sellers.json, cities.json, carrier.json) and from what earlier calls did.
using System.Globalization;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace BriroVex.Stubs.Server
{
    public static class Program
    {
        /// <summary>Arguments: the base URL to listen on, and the activation processing time in seconds.</summary>
        public static void Main(string[] args)
        {
            var baseUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/API/V2/";
            var processingSeconds = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 40;
            new Service(baseUrl, TimeSpan.FromSeconds(processingSeconds)).Start();
            Console.WriteLine($"Service stand-in on {baseUrl}, activations take {processingSeconds} s");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class Service
    {
        // The token the app sends in its BriroVexAppToken header (Settings.GetBaseRequestWithAuth).
        private const string AppToken = "YOUR_APP_TOKEN";

        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly string basePath;
        private readonly TimeSpan processingTime;
        private readonly List<Seller> sellers;
        private readonly List<City> cities;
        private readonly HashSet<string> iccs;
        private readonly HashSet<string> lines;
        private readonly HashSet<(int UserID, string DeviceID)> openSessions = new HashSet<(int, string)>();
        private readonly Dictionary<string, Activation> activations = new Dictionary<string, Activation>(StringComparer.OrdinalIgnoreCase);
        private readonly Random random = new Random();

        public Service(string baseUrl, TimeSpan processingTime)
        {
            listener.Prefixes.Add(baseUrl);
            basePath = new Uri(baseUrl).AbsolutePath;
            this.processingTime = processingTime;
            sellers = Load<List<Seller>>("sellers.json");
            cities = Load<List<City>>("cities.json");
            var carrier = Load<Carrier>("carrier.json");
            iccs = new HashSet<string>(carrier.ICCs, StringComparer.OrdinalIgnoreCase);
            lines = new HashSet<string>(carrier.Lines);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        public void Stop()
        {
            listener.Close();
        }

        private static T Load<T>(string file)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file)), Json);
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var call = request.Url.AbsolutePath.Substring(basePath.Length);
            var body = new StreamReader(request.InputStream).ReadToEnd();
            object answer = null;
            var status = HttpStatusCode.NotFound;

            if (call != "Users/LogIn" && request.Headers["BriroVexAppToken"] != AppToken)
                status = HttpStatusCode.Unauthorized;
            else if (request.HttpMethod == "POST")
            {
                try
                {
                    lock (activations)
                    {
                        answer = call switch
                        {
                            "Users/LogIn" => LogIn(Read<LogInRequest>(body)),
                            "Users/CloseSession" => CloseSession(Read<CloseSessionRequest>(body)),
                            "ICC/GetCities" => new { Cities = cities },
                            "ICC/StoreICCActivation" => StoreICCActivation(Read<ActivationRequest>(body)),
                            "ICC/RechargeICCActivation" => RechargeICCActivation(Read<ActivationRequest>(body)),
                            "Recharge/FromBriroVex" => Recharge(Read<RechargeRequest>(body)),
                            _ => null
                        };
                    }
                    if (answer != null)
                        status = HttpStatusCode.OK;
                }
                catch (JsonException)
                {
                    status = HttpStatusCode.BadRequest;
                }
            }

            context.Response.StatusCode = (int)status;
            if (answer != null)
            {
                context.Response.ContentType = "application/json";
                var json = JsonSerializer.SerializeToUtf8Bytes(answer, Json);
                context.Response.OutputStream.Write(json);
            }
            context.Response.Close();
        }

        private static T Read<T>(string body)
        {
            return JsonSerializer.Deserialize<T>(body, Json);
        }

        private object LogIn(LogInRequest request)
        {
            var seller = sellers.FirstOrDefault(s => string.Equals(s.Email, request.Username, StringComparison.OrdinalIgnoreCase)
                                                     && s.Password == request.Password);
            if (seller == null)
                return new { IsValidUser = false, User = (object)null, Message = "Correo o contraseña incorrectos" };

            openSessions.Add((seller.ID, request.DeviceID));
            return new
            {
                IsValidUser = true,
                User = new { seller.ID, seller.RoleID, seller.Email, seller.Name, seller.Phone },
                Message = "Sesion iniciada"
            };
        }

        private object CloseSession(CloseSessionRequest request)
        {
            return new { SessionClosed = openSessions.Remove((request.UserID, request.DeviceID)) };
        }

        private object StoreICCActivation(ActivationRequest request)
        {
            var city = cities.FirstOrDefault(c => c.ID == request.CityID);
            if (!iccs.Contains(request.ICC ?? string.Empty))
                return new { Success = false, Message = $"El ICC {request.ICC} no existe" };
            if (city == null)
                return new { Success = false, Message = $"La ciudad {request.CityID} no existe" };

            var registered = !activations.TryGetValue(request.ICC, out var activation);
            if (registered)
                activations[request.ICC] = activation = new Activation { City = city, RegisteredAt = DateTime.UtcNow };

            if (activation.Phone == null && DateTime.UtcNow - activation.RegisteredAt >= processingTime)
            {
                activation.Phone = NewPhone(activation.City.Lada);
                lines.Add(activation.Phone);
            }

            if (activation.Phone != null)
                return new { Success = true, CanRecharge = true, activation.Phone, Message = $"La activacion termino, el numero nuevo es {activation.Phone}" };
            if (registered)
                return new { Success = true, ActivationPending = true, Message = "Se registro la activacion correctamente" };
            return new { Success = false, ActivationPending = true, Message = "La activacion sigue en proceso" };
        }

        private string NewPhone(string lada)
        {
            string phone;
            do
                phone = lada + random.NextInt64(0, (long)Math.Pow(10, 10 - lada.Length)).ToString(new string('0', 10 - lada.Length));
            while (lines.Contains(phone));
            return phone;
        }

        private object RechargeICCActivation(ActivationRequest request)
        {
            if (!activations.TryGetValue(request.ICC ?? string.Empty, out var activation))
                return new { Success = false, Text = $"El ICC {request.ICC} no tiene una activacion" };
            if (activation.Phone == null)
                return new { Success = false, Text = "La activacion sigue en proceso" };
            if (activation.ToppedUp)
                return new { Success = false, Text = $"La linea {activation.Phone} ya fue recargada" };

            activation.ToppedUp = true;
            return new { Success = true, Text = "Activacion exitosa" };
        }

        private object Recharge(RechargeRequest request)
        {
            if (!lines.Contains(request.PhoneToCharge ?? string.Empty))
                return new { Success = false, Text = $"El numero {request.PhoneToCharge} no es de la compañia" };
            return new { Success = true, Text = "Activacion exitosa" };
        }

        private class Seller
        {
            public int ID { get; set; }
            public int RoleID { get; set; }
            public string Email { get; set; }
            public string Name { get; set; }
            public string Phone { get; set; }
            public string Password { get; set; }
        }

        public class City
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public string State { get; set; }
            public string Lada { get; set; }
        }

        private class Carrier
        {
            public List<string> ICCs { get; set; }
            public List<string> Lines { get; set; }
        }

        private class Activation
        {
            public City City { get; set; }
            public DateTime RegisteredAt { get; set; }
            public string Phone { get; set; }
            public bool ToppedUp { get; set; }
        }

        private record LogInRequest(string Username, string Password, string DeviceID);

        private record CloseSessionRequest(int UserID, string DeviceID);

        private record ActivationRequest(string ICC, int CityID);

        private record RechargeRequest(string PhoneToCharge);
    }
}
