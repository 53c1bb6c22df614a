using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace Dalrazo.Emails.Servicios
{
    using Dalrazo.Emails.Configuraciones;
    using Dalrazo.Modelos;

    /// <summary>
    /// Implementación de <see cref="IEnvioDeEmails"/>
    /// </summary>
    public class EnvioDeEmails : IEnvioDeEmails
    {
        private readonly OpcionesDeEnvioDeEmails opciones;

        /// <summary>
        /// Maps MIME types to the extension forced onto attachment names. Lookup ignores case, so
        /// "Application/PDF" matches as well. Types that are not listed leave the name unchanged.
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

        public EnvioDeEmails(IOptions<OpcionesDeEnvioDeEmails> p_opciones)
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
            MailMessage l_mensaje = new MailMessage();

            // Recipients go only into To, so every recipient sees all the others.
            l_mensaje.From = new MailAddress(p_de.ToString());
            foreach (Email l_receptor in p_a)
                l_mensaje.To.Add((string)l_receptor);

            // A subject read from a file may end in a line break, which is not valid in a header.
            // Every line ending ("\r\n", "\n" or "\r", whatever the platform) becomes a space.
            l_mensaje.Subject = p_asunto.ReplaceLineEndings(" ");
            l_mensaje.SubjectEncoding = Encoding.UTF8;
            l_mensaje.Body = p_html;
            l_mensaje.BodyEncoding = Encoding.UTF8;
            l_mensaje.IsBodyHtml = true;

            foreach (IEnvioDeEmails.Adjunto l_adjunto in p_adjuntos)
            {
                // The stream is read when the message is sent. It must stay open and positioned at
                // the start until Envia returns.
                l_mensaje.Attachments.Add(new Attachment(l_adjunto.Contenido, NombreDeFichero(l_adjunto), l_adjunto.TipoMime));
            }

            using (SmtpClient l_servidorSMTP = new SmtpClient(this.opciones.Host, this.opciones.Puerto))
            {
                l_servidorSMTP.EnableSsl = this.opciones.Ssl;
                // If no user is configured, Credentials is set to null so the connection goes out
                // unauthenticated.
                l_servidorSMTP.UseDefaultCredentials = false;
                if (!string.IsNullOrEmpty(this.opciones.Usuario))
                    l_servidorSMTP.Credentials = new NetworkCredential(this.opciones.Usuario, this.opciones.Password);
                else
                    l_servidorSMTP.Credentials = null;
                l_servidorSMTP.Send(l_mensaje);
            }
        }
        
        /// <summary>
        /// Obtiene el nombre del fichero de un adjunto asociado a los emails
        /// </summary>
        /// <param name="p_adjunto">Adjunto para el que obtener el nombre</param>
        /// <returns>El nombre corregido</returns>
        private string NombreDeFichero(IEnvioDeEmails.Adjunto p_adjunto)
        {
            // For example, "informe" with type application/pdf becomes "informe.pdf", and
            // "datos.txt" with image/png becomes "datos.png".
            if (extensionesPorTipoMime.TryGetValue(p_adjunto.TipoMime, out string l_extension))
            {
                return Path.ChangeExtension(p_adjunto.Nombre, l_extension);
            }

            return p_adjunto.Nombre;
        }
    }
}
