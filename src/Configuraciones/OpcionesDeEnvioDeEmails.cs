namespace Dalrazo.Emails.Configuraciones
{
    /// <summary>
    /// Configuración para el envío de emails
    /// </summary>
    public class OpcionesDeEnvioDeEmails
    {
        /// <summary>
        /// Host del servidor SMTP del que se enviarán los emails
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Puerto del servidor SMTP en el que se escucha
        /// </summary>
        public int Puerto { get; set; }

        /// <summary>
        /// Indicador de si la conexión con el servidor SMTP se hará por SSL
        /// </summary>
        public bool Ssl { get; set; } = true;

        /// <summary>
        /// Usuario para el acceso a la cuenta de correo electrónico
        /// </summary>
        public string Usuario { get; set; }

        /// <summary>
        /// Contraseña para el acceso a la cuenta de correo electrónico
        /// </summary>
        public string Password { get; set; }
    }
}
