/*
 * AutoMapper profile that turns three kinds of Secret Server responses into SecretData: a
 * bad-request body, a secret model and a secret detail-state view. Each map sets only one or two
 * members and ignores all others, so a result carries either an error classification or a property
 * list. Two private GetError overloads turn either a text error code or an access-state enum into
 * AccessSecretError.
 */
using System.Linq;
using AutoMapper;
using Zendedex.ConnectionManager.SecretServer.Constants;
using Zendedex.ConnectionManager.SecretServer.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;

namespace Mappings
{
    /// <summary>
    /// SecretServer model to connection manager
    /// </summary>
    internal class SecretServerMappingProfile : Profile
    {
        /// <summary>
        /// ctor
        /// </summary>
        public SecretServerMappingProfile()
        {
            // The ErrorCode text goes through the string overload of GetError, while Message is
            // copied unchanged.
            CreateMap<BadRequestResponse, SecretData>()
                .ForMember(x => x.AccessSecretError,
                    opt => opt.MapFrom(src => GetError(src.ErrorCode)))
                .ForMember(x => x.ErrorMessage, opt => opt.MapFrom(src => src.Message))
                .ForAllOtherMembers(opt => opt.Ignore());
            
            // Items whose IsFile is true are dropped, and a null IsFile counts as not a file; null
            // Items gives an empty list, so Properties is never null after this map.
            CreateMap<SecretModel, SecretData>()
                .ForMember(x => x.Properties,
                    opt => opt.MapFrom(src => 
                        src.Items == null 
                            ? new System.Collections.Generic.List<RestSecretItem>() 
                            : src.Items.Where(x => !(x.IsFile ?? false)).ToList()))
                .ForAllOtherMembers(opt => opt.Ignore());

            CreateMap<SecretDetailStateViewModel, SecretData>()
                .ForMember(x => x.AccessSecretError, opt => opt.MapFrom(src => GetError(src)))
                .ForAllOtherMembers(opt => opt.Ignore());
        }

        private AccessSecretError GetError(SecretDetailStateViewModel model)
        {
            // A missing state is classed as AccessDenied, not None.
            if (!model.SecretState.HasValue)
                return AccessSecretError.AccessDenied;

            // For RequiresCheckout, only IsCheckedOut equal to true gives SecretCheckedOut; false
            // or null gives ValidateSecretCheckoutRequired. Any state not listed falls to
            // AccessDenied.
            return model.SecretState.Value switch
            {
                SecretAccessRequired.None => AccessSecretError.None,
                SecretAccessRequired.RequiresCheckout => model.IsCheckedOut == true
                    ? AccessSecretError.SecretCheckedOut
                    : AccessSecretError.ValidateSecretCheckoutRequired,
                SecretAccessRequired.RequiresApproval => AccessSecretError.SecretAccessApprovalDenied,
                SecretAccessRequired.RequiresComment => AccessSecretError.ValidateSecretAccessCommentRequired,
                SecretAccessRequired.RequiresDoubleLockPassword => AccessSecretError.SecretAccessDoubleLock,
                SecretAccessRequired.RequiresCheckoutAndComment => AccessSecretError.RequiresCheckoutAndComment,
                _ => AccessSecretError.AccessDenied
            };
        }

        private AccessSecretError GetError(string errorString)
        {
            // A null code means no error, so a response carrying only a message maps to None.
            if (errorString == null)
                return AccessSecretError.None;

            AccessSecretError error;
            // Codes must match exactly, case included; for example "checkedout" yields
            // UnknownErrorCode, which is kept apart from AccessDenied. AccessApprovalPending can
            // only come from this text path, never from the state overload.
            switch (errorString)
            {
                case "CheckedOut":
                    error = AccessSecretError.SecretCheckedOut;
                    break;
                case "AccessApprovalDenied":
                    error = AccessSecretError.SecretAccessApprovalDenied;
                    break;
                case "AccessCommentRequired":
                    error = AccessSecretError.ValidateSecretAccessCommentRequired;
                    break;
                case "DoubleLockRequired":
                    error = AccessSecretError.SecretAccessDoubleLock;
                    break;
                case "AccessApprovalPending":
                    error = AccessSecretError.SecretAccessApprovalPending;
                    break;
                case "AccessDenied":
                    error = AccessSecretError.AccessDenied;
                    break;
                default:
                    error = AccessSecretError.UnknownErrorCode;
                    break;
            }

            return error;
        }
    }
}
