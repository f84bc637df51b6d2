/*
 * Pairs a login type with a token; the type is fixed at construction, while the token can change
 * later.
 */
namespace Zalmeto.Core.Models {
    public class Login {
        public Login(LoginType type, string token) {
            Type = type;
            Token = token;
        }

        public string Token { get; set; }

        public LoginType Type { get; private set; }
    }
}
