using AutoMapper;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Gives the model of a secret that a failed operation is retried with.
    /// </summary>
    internal sealed class SecretMapper
    {
        private readonly IMapper _mapper;

        public SecretMapper(IMapper mapper)
        {
            _mapper = mapper;
        }

        /// <summary>A local secret is its own model: the retry sends the same secret again.</summary>
        public Secret MapToSecretModel(Secret secret)
        {
            return secret;
        }
    }
}
