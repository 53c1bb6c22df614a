namespace Dalrazo.Modelos
{
    /// <summary>
    /// Dirección de correo electrónico
    /// </summary>
    public class Email
    {
        private readonly string direccion;

        /// <summary>
        /// Crea una instancia de <see cref="Email"/> a partir de su texto
        /// </summary>
        /// <param name="p_direccion">Texto de la dirección de correo electrónico</param>
        public Email(string p_direccion)
        {
            // No se valida aquí: MailAddress y MailboxAddress.Parse rechazan una dirección mal formada.
            this.direccion = p_direccion;
        }

        /// <summary>
        /// Devuelve el texto de la dirección de correo electrónico
        /// </summary>
        /// <returns>El texto de la dirección</returns>
        public override string ToString()
        {
            return this.direccion;
        }

        /// <summary>
        /// Convierte explícitamente un <see cref="Email"/> en el texto de su dirección
        /// </summary>
        /// <param name="p_email">Dirección de correo electrónico</param>
        public static explicit operator string(Email p_email)
        {
            return p_email.ToString();
        }
    }
}
