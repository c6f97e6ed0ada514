using System.Linq.Expressions;
using Zendedex.ConnectionManager.SecretServer.Models.SoapService;
using AutoMapper;
namespace Mappings
{
	/// <summary>
	/// This class contains the Mapping Information used to map between GetSymmetricKeyResult and CryptoKeys
	/// </summary>
	/// <exclude />
	internal class SymmetricKeyResultProfile : Profile
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="SymmetricKeyResultProfile"/> class.
		/// </summary>
		public SymmetricKeyResultProfile()
		{

			// From GetSymmetricKeyResult To CryptoKeys
			CreateMap<GetSymmetricKeyResult, CryptoKeys>()
			.ForMember((CryptoKeys dest) => dest.Iv, (IMemberConfigurationExpression<GetSymmetricKeyResult, CryptoKeys, byte[]> opt) => opt.MapFrom<byte[]>((GetSymmetricKeyResult src) => SecretSessionManager.RsaProvider.Decrypt(src.IV, true))).ForMember((CryptoKeys dest) => dest.Key, (IMemberConfigurationExpression<GetSymmetricKeyResult, CryptoKeys, byte[]> opt) => opt.MapFrom<byte[]>((GetSymmetricKeyResult src) => SecretSessionManager.RsaProvider.Decrypt(src.Key, true))).ForMember((CryptoKeys dest) => dest.SessionIv, (IMemberConfigurationExpression<GetSymmetricKeyResult, CryptoKeys, byte[]> opt) => opt.MapFrom<byte[]>((GetSymmetricKeyResult src) => SecretSessionManager.RsaProvider.Decrypt(src.SessionIV, true))).ForMember((CryptoKeys dest) => dest.SessionKey, (IMemberConfigurationExpression<GetSymmetricKeyResult, CryptoKeys, byte[]> opt) => opt.MapFrom<byte[]>((GetSymmetricKeyResult src) => SecretSessionManager.RsaProvider.Decrypt(src.SessionKey, true))).ForAllOtherMembers(delegate(IMemberConfigurationExpression<GetSymmetricKeyResult, CryptoKeys, object> opt)
			{

				// Only Iv, Key, SessionIv and SessionKey are filled; every other CryptoKeys member
				// keeps its default, so any member added later stays unset until it gets its own
				// mapping. Each of those four values is RSA-decrypted with OAEP padding (the true
				// argument) using SecretSessionManager.RsaProvider, so a reply encrypted for
				// another key pair or with PKCS#1 v1.5 padding fails during mapping.
				opt.Ignore();
			})
			;
		}

	}

}
