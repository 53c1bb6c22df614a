// Ejemplo de uso: dotnet run --project ejemplo -- <host> <puerto> <de> <a> [<a>...]
using Dalrazo.Emails.Configuraciones;
using Dalrazo.Emails.Servicios;
using Dalrazo.Modelos;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Linq;
using System.Text;

// Needs host, port, sender and at least one recipient; with fewer arguments it prints the usage
// and exits with code 1.
if (args.Length < 4)
{
    Console.WriteLine("Uso: <host> <puerto> <de> <a> [<a>...]");
    return 1;
}

// SSL is always off here. A port that is not an integer makes int.Parse throw before anything is
// sent.
IOptions<OpcionesDeEnvioDeEmails> l_opciones = Options.Create(new OpcionesDeEnvioDeEmails { Host = args[0], Puerto = int.Parse(args[1]), Ssl = false });
Email l_de = new(args[2]);
Email[] l_a = args.Skip(3).Select(p_direccion => new Email(p_direccion)).ToArray();
// "{Idioma}" stays literal in the path; the first object passed to EnviaDePlantillas fills it in,
// giving the "es" folder.
string l_plantillas = Path.Combine(AppContext.BaseDirectory, "plantillas", "{Idioma}");

// Both implementations send the same message, and a failure in one is only printed, so the other
// still runs.
foreach (IEnvioDeEmails l_envio in new IEnvioDeEmails[] { new EnvioDeEmails(l_opciones), new EnvioDeEmailsMailkit(l_opciones) })
{
    try
    {
        // Cada envío lee el adjunto de nuevo: el flujo queda al final tras mandarlo.
        using MemoryStream l_resumen = new(Encoding.UTF8.GetBytes("Pedido 1024: 2 artículos, 59,90 €"));
        l_envio.EnviaDePlantillas(l_de, l_a, Path.Combine(l_plantillas, "asunto.txt"), Path.Combine(l_plantillas, "cuerpo.html"),
            new { Idioma = "es" }, new { Nombre = "Ana", Numero = 1024, Total = "59,90" },
            new IEnvioDeEmails.Adjunto("resumen", l_resumen, "text/plain"));
        Console.WriteLine($"{l_envio.GetType().Name}: enviado a {string.Join(", ", l_a.Select(p_direccion => p_direccion.ToString()))}");
    }
    catch (Exception l_excepcion)
    {
        Console.WriteLine($"{l_envio.GetType().Name}: {l_excepcion.Message}");
    }
}

// Returns 0 even when a send failed, since errors are only written to the console.
return 0;
