/*
 * Sends a student login request built from its parameters and returns the login asynchronously.
 */
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Rubicon
{
    public interface IStudentAuthenticationService
    {
        Task<StudentLogin> MakeStudentLoginRequest(StudentLoginParams loginParams);
    }
}
