using Microsoft.Extensions.Options;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrazo.Emails.Servicios
{
    using Dalrazo.Emails.Configuraciones;
    using Dalrazo.Modelos;
    using System.Linq;

    /// <summary>
    /// Implementación de <see cref="IEnvioDeEmails"/>
    /// </summary>
    public class EnvioDeEmailsMailkit : IEnvioDeEmails
    {
        private readonly OpcionesDeEnvioDeEmails opciones;

        /// <summary>
        /// Same table as in EnvioDeEmails. Both copies must be kept in step so the two
        /// implementations name attachments alike.
        /// </summary>
        public static readonly Dictionary<string, string> extensionesPorTipoMime = new(StringComparer.InvariantCultureIgnoreCase)
        {
            ["application/pdf"] = ".pdf",
            ["application/json"] = ".json",
            ["application/xml"] = ".xml",
            ["application/zip"] = ".zip",
            ["text/plain"] = ".txt",
            ["text/html"] = ".html",
            ["text/xml"] = ".xml",
            ["image/gif"] = ".gif",
            ["image/jpeg"] = ".jpeg",
            ["image/tiff"] = ".tiff",
            ["image/png"] = ".png"
        };

        public EnvioDeEmailsMailkit(IOptions<OpcionesDeEnvioDeEmails> p_opciones)
        {
            this.opciones = p_opciones.Value;
        }

        /// <summary>
        /// Manda un email a una colección de direcciones de correo electrónico
        /// </summary>
        /// <param name="p_de">Dirección del que envía el email</param>
        /// <param name="p_a">Direccines de correo a las que se envía el email</param>
        /// <param name="p_asunto">Asunto del email</param>
        /// <param name="p_html">Cuerpo del email</param>
        /// <param name="p_adjuntos">Ficheros que se adjuntarán al mensaje</param>
        public void Envia(Email p_de, Email[] p_a, string p_asunto, string p_html, IEnvioDeEmails.Adjunto[] p_adjuntos)
        {
            MimeMessage l_mensaje = new();
            // MailboxAddress.Parse throws ParseException on malformed text, before anything is
            // sent.
            l_mensaje.From.Add(MailboxAddress.Parse(p_de.ToString()));
            foreach (Email l_receptor in p_a)
            {
                l_mensaje.To.Add(MailboxAddress.Parse(l_receptor.ToString()));
            }

            // Unlike EnvioDeEmails, line breaks in the subject are not replaced here. MimeKit
            // encodes the header itself.
            l_mensaje.Subject = p_asunto;

            // With no attachments the body is a single HTML part. Otherwise it is multipart/mixed
            // with the HTML part first, followed by the attachments.
            if (p_adjuntos.Any())
            {
                // This projection is lazy. Each MimePart, and its file name, is created while the
                // loop below adds it.
                IEnumerable<MimePart> l_adjuntos = p_adjuntos.Select(p_adjunto =>
                    new MimePart(p_adjunto.TipoMime)
                    {
                        Content = new MimeContent(p_adjunto.Contenido, ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = NombreDeFichero(p_adjunto)
                    });
                Multipart l_cuerpo = new("mixed")
                {
                    new TextPart(MimeKit.Text.TextFormat.Html) { Text = p_html }
                };

                foreach (MimeEntity l_adjunto in l_adjuntos)
                {
                    l_cuerpo.Add(l_adjunto);
                }

                l_mensaje.Body = l_cuerpo;

            }
            else
            {
                l_mensaje.Body = new TextPart(MimeKit.Text.TextFormat.Html)
                {
                    Text = p_html
                };
            }

            using MailKit.Net.Smtp.SmtpClient client = new();

            // As in EnvioDeEmails, Ssl requires STARTTLS (a server that does not offer it is
            // refused); without Ssl the connection stays in plain text.
            client.Connect(this.opciones.Host, this.opciones.Puerto, this.opciones.Ssl ? MailKit.Security.SecureSocketOptions.StartTls : MailKit.Security.SecureSocketOptions.None);

            // An empty or null user skips AUTH, so the mail goes out unauthenticated.
            if (!string.IsNullOrEmpty(this.opciones.Usuario))
                client.Authenticate(this.opciones.Usuario, this.opciones.Password);

            client.Send(l_mensaje);
            // Passing true sends QUIT before disconnecting. If Send throws, this line is skipped,
            // and the using statement only disposes the client.
            client.Disconnect(true);
        }

        /// <summary>
        /// Obtiene el nombre del fichero de un adjunto asociado a los emails
        /// </summary>
        /// <param name="p_adjunto">Adjunto para el que obtener el nombre</param>
        /// <returns>El nombre corregido</returns>
        private static string NombreDeFichero(IEnvioDeEmails.Adjunto p_adjunto)
        {
            // A null TipoMime makes TryGetValue throw ArgumentNullException.
            if (extensionesPorTipoMime.TryGetValue(p_adjunto.TipoMime, out string? l_extension))
            {
                return Path.ChangeExtension(p_adjunto.Nombre, l_extension);
            }

            return p_adjunto.Nombre;
        }
    }
}
