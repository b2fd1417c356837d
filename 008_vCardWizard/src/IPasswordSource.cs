/*
 * Contract exposing one readable and writable password string property.
 */
namespace vCardWizard
{
    interface IPasswordSource
    {
        string Password { get; set; }
    }
}
