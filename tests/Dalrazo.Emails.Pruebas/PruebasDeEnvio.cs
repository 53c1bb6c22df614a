/*
 * Runs both IEnvioDeEmails implementations against a netDumbster SMTP server in the same process,
 * and reads back what the server received. xUnit builds a new instance of the class for each test,
 * so each test gets its own server, temporary folder and sender, and Dispose removes both
 * afterwards. Crea builds an implementation by reflection and points it at the server, Plantilla
 * writes template files under the folder, and Recibido parses a received message with MimeKit.
 * Theories repeat the same checks for both types, while facts cover template paths, subject line
 * endings, a missing template file and placeholder replacement.
 */
using Dalrazo.Emails.Configuraciones;
using Dalrazo.Emails.Servicios;
using Dalrazo.Modelos;
using Dalrazo.Utilidades;
using Microsoft.Extensions.Options;
using MimeKit;
using netDumbster.smtp;
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using Xunit;

namespace Dalrazo.Emails.Pruebas
{
    /// <summary>
    /// Pruebas de los envíos contra un servidor SMTP real en el mismo proceso
    /// </summary>
    public sealed class PruebasDeEnvio : IDisposable
    {
        /// <summary>
        /// Crea reads the port from Configuration.Port, so no port number is written into the
        /// tests.
        /// </summary>
        private readonly SimpleSmtpServer servidor = SimpleSmtpServer.Start();
        private readonly string carpeta = Directory.CreateTempSubdirectory().FullName;
        private readonly Email de = new("de@ejemplo.com");

        public void Dispose()
        {
            this.servidor.Dispose();
            // The recursive delete also removes the language subfolders that Plantilla creates.
            Directory.Delete(this.carpeta, true);
        }

        private IEnvioDeEmails Crea(Type p_tipo, bool p_ssl = false)
        {
            OpcionesDeEnvioDeEmails l_opciones = new() { Host = "127.0.0.1", Puerto = this.servidor.Configuration.Port, Ssl = p_ssl };
            // Each tested type needs a public constructor that takes a single
            // IOptions<OpcionesDeEnvioDeEmails>, or CreateInstance throws.
            return (IEnvioDeEmails)Activator.CreateInstance(p_tipo, Options.Create(l_opciones));
        }

        private MimeMessage Recibido(int p_indice)
        {
            // Data holds the raw text of the message, so it is turned into UTF-8 bytes and parsed
            // to reach the subject, the HTML body and the attachments.
            return MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(this.servidor.ReceivedEmail[p_indice].Data)));
        }

        private void Plantilla(string p_ruta, string p_texto)
        {
            string l_ruta = Path.Combine(this.carpeta, p_ruta);
            // Creates folders such as "es" so that a template can sit under a language segment of
            // its path.
            Directory.CreateDirectory(Path.GetDirectoryName(l_ruta));
            File.WriteAllText(l_ruta, p_texto);
        }

        [Theory]
        [InlineData(typeof(EnvioDeEmails))]
        [InlineData(typeof(EnvioDeEmailsMailkit))]
        public void EnviaConAdjuntosAVariosReceptores(Type p_tipo)
        {
            IEnvioDeEmails l_envio = this.Crea(p_tipo);
            Email[] l_a = { new("ana@ejemplo.com"), new("luis@ejemplo.com") };
            using MemoryStream l_contenido = new(Encoding.ASCII.GetBytes("%PDF-1.4"));

            // The attachment is named "informe" with no extension, and the checks below expect it
            // to arrive as "informe.pdf".
            l_envio.Envia(this.de, l_a, "Informe", "<p>Adjunto</p>", new[] { new IEnvioDeEmails.Adjunto("informe", l_contenido, "application/pdf") });

            Assert.Equal(1, this.servidor.ReceivedEmailCount);
            // One message reaches the server with both recipients, in the order they were given.
            Assert.Equal(new[] { "ana@ejemplo.com", "luis@ejemplo.com" }, this.servidor.ReceivedEmail[0].ToAddresses.Select(p_direccion => p_direccion.ToString()));
            MimeMessage l_mensaje = this.Recibido(0);
            Assert.Equal("Informe", l_mensaje.Subject);
            Assert.Contains("<p>Adjunto</p>", l_mensaje.HtmlBody);
            MimePart l_adjunto = Assert.Single(l_mensaje.Attachments.OfType<MimePart>());
            Assert.Equal("informe.pdf", l_adjunto.FileName);
            Assert.Equal("application/pdf", l_adjunto.ContentType.MimeType);
        }

        [Theory]
        [InlineData(typeof(EnvioDeEmails))]
        [InlineData(typeof(EnvioDeEmailsMailkit))]
        public void LasSobrecargasSinAdjuntosOConUnReceptorLleganAlServidor(Type p_tipo)
        {
            IEnvioDeEmails l_envio = this.Crea(p_tipo);
            Email l_a = new("ana@ejemplo.com");

            // Covers three overloads: one recipient, an array with one recipient, and one
            // recipient with an empty attachment array.
            l_envio.Envia(this.de, l_a, "1", "<p>1</p>");
            l_envio.Envia(this.de, new[] { l_a }, "2", "<p>2</p>");
            l_envio.Envia(this.de, l_a, "3", "<p>3</p>", Array.Empty<IEnvioDeEmails.Adjunto>());

            Assert.Equal(3, this.servidor.ReceivedEmailCount);
            // El servidor no guarda los mensajes en el orden de llegada.
            foreach (MimeMessage l_mensaje in Enumerable.Range(0, 3).Select(this.Recibido))
            {
                Assert.Equal("ana@ejemplo.com", l_mensaje.To.Mailboxes.Single().Address);
                // Sin adjuntos el cuerpo es una sola parte text/html.
                TextPart l_cuerpo = Assert.IsType<TextPart>(l_mensaje.Body);
                Assert.Equal("text/html", l_cuerpo.ContentType.MimeType);
                // Each body repeats its subject, so every message can be checked on its own even
                // though the server may hold them in any order.
                Assert.Equal($"<p>{l_mensaje.Subject}</p>", l_cuerpo.Text.Trim());
            }
        }

        [Theory]
        [InlineData(typeof(EnvioDeEmails), typeof(SmtpException))]
        [InlineData(typeof(EnvioDeEmailsMailkit), typeof(NotSupportedException))]
        public void ConSslNoSeEnviaAUnServidorSinStartTls(Type p_tipo, Type p_excepcion)
        {
            // With Ssl set to true, sending must fail because this server offers no STARTTLS. Each
            // library reports this with its own exception type.
            IEnvioDeEmails l_envio = this.Crea(p_tipo, true);

            Assert.Throws(p_excepcion, () => l_envio.Envia(this.de, new Email("ana@ejemplo.com"), "Asunto", "<p>Hola</p>"));
            Assert.Equal(0, this.servidor.ReceivedEmailCount);
        }

        [Fact]
        public void EnviaDePlantillasLeeLaCarpetaDeLaRutaEInterpolaElTexto()
        {
            this.Plantilla("es/asunto.txt", "Pedido {Numero}");
            // "{color: red}" does not match the \w+ pattern, so the CSS passes through unchanged.
            this.Plantilla("es/cuerpo.html", "<style>p {color: red}</style><p>Hola {Nombre}, {Idioma}</p>");
            this.Plantilla("en/asunto.txt", "Order {Numero}");
            IEnvioDeEmails l_envio = this.Crea(typeof(EnvioDeEmails));

            // The first object only fills {Idioma} in the paths, which selects "es"; the "en"
            // template is never read. The second object fills the text.
            l_envio.EnviaDePlantillas(this.de, new Email("ana@ejemplo.com"), Path.Combine(this.carpeta, "{Idioma}", "asunto.txt"), Path.Combine(this.carpeta, "{Idioma}", "cuerpo.html"),
                new { Idioma = "es" }, new { Numero = 7, Nombre = "Ana" });

            MimeMessage l_mensaje = this.Recibido(0);
            Assert.Equal("Pedido 7", l_mensaje.Subject);
            // El valor de la ruta no se aplica al texto, y el CSS queda como está.
            Assert.Equal("<style>p {color: red}</style><p>Hola Ana, {Idioma}</p>", l_mensaje.HtmlBody.Trim());
        }

        [Fact]
        public void EnvioDeEmailsDejaEnUnaLineaElAsuntoConCualquierFinDeLinea()
        {
            IEnvioDeEmails l_envio = this.Crea(typeof(EnvioDeEmails));

            // Both CRLF and LF endings must give "Pedido 7": each break between words becomes a
            // single space and trailing breaks are dropped.
            l_envio.Envia(this.de, new Email("ana@ejemplo.com"), "Pedido\r\n7\r\n", "<p>Hola</p>");
            l_envio.Envia(this.de, new Email("ana@ejemplo.com"), "Pedido\n7\n", "<p>Hola</p>");

            Assert.Equal(2, this.servidor.ReceivedEmailCount);
            Assert.All(Enumerable.Range(0, 2).Select(this.Recibido), p_mensaje => Assert.Equal("Pedido 7", p_mensaje.Subject));
        }

        [Fact]
        public void EnviaDePlantillaMandaElAsuntoLiteralYUnCuerpoVacioSinFichero()
        {
            IEnvioDeEmails l_envio = this.Crea(typeof(EnvioDeEmailsMailkit));

            // With EnviaDePlantilla the subject is sent as written, without placeholder
            // replacement. A missing body file yields an empty body instead of an exception.
            l_envio.EnviaDePlantilla(this.de, new Email("ana@ejemplo.com"), "Aviso {Numero}", Path.Combine(this.carpeta, "no-existe.html"), new { }, new { Numero = 7 });

            MimeMessage l_mensaje = this.Recibido(0);
            Assert.Equal("Aviso {Numero}", l_mensaje.Subject);
            Assert.Equal("", l_mensaje.HtmlBody.Trim());
        }

        [Fact]
        public void DamePlantillaInterpolaSoloLaRuta()
        {
            this.Plantilla("en/cuerpo.html", "<p>Hello {Nombre}</p>");

            // Only the path is interpolated; the file's contents come back with {Nombre}
            // untouched.
            string l_plantilla = EmailsExtensiones.DamePlantilla(Path.Combine(this.carpeta, "{Idioma}", "cuerpo.html"), new (string, object)[] { ("Idioma", "en") });

            Assert.Equal("<p>Hello {Nombre}</p>", l_plantilla);
        }

        [Fact]
        public void InterpolaReemplazaLosNombresConocidosYDejaLasDemasLlaves()
        {
            // {A} becomes "1", and {B} becomes "" because its value is null. {Otro} has no pair,
            // so it stays. "{ x }" contains spaces and "{}" is empty, so neither matches the
            // pattern.
            string l_resultado = InterpolacionDeCadenas.Interpola("{A}-{B}-{Otro}-{ x }-{}", new (string, object)[] { ("A", 1), ("B", null) });

            Assert.Equal("1--{Otro}-{ x }-{}", l_resultado);
        }

        [Theory]
        [InlineData(typeof(EnvioDeEmails), typeof(FormatException))]
        [InlineData(typeof(EnvioDeEmailsMailkit), typeof(ParseException))]
        public void UnaDireccionMalFormadaSeRechazaAntesDeEnviar(Type p_tipo, Type p_excepcion)
        {
            IEnvioDeEmails l_envio = this.Crea(p_tipo);

            // The address parser rejects the text before any connection is made, so the server
            // receives nothing.
            Assert.Throws(p_excepcion, () => l_envio.Envia(this.de, new Email("no es una direccion"), "Asunto", "<p>Hola</p>"));
            Assert.Equal(0, this.servidor.ReceivedEmailCount);
        }
    }
}
