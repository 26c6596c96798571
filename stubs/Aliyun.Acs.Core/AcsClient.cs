// Stand-in for the cloud SDK core (client, profile, request/response bases, exceptions): only the members
// the project calls. The cloud service is not part of this build, so every request fails the way the SDK
// reports an unreachable server (a ClientException), which the callers already handle.
using System;

namespace Aliyun.Acs.Core
{
    public class AcsResponse
    {
    }

    public abstract class AcsRequest<T> where T : AcsResponse
    {
    }

    public interface IAcsClient
    {
        T GetAcsResponse<T>(AcsRequest<T> request) where T : AcsResponse;
    }

    public class DefaultAcsClient : IAcsClient
    {
        private readonly Profile.IClientProfile _profile;

        public DefaultAcsClient(Profile.IClientProfile profile)
        {
            _profile = profile;
        }

        public T GetAcsResponse<T>(AcsRequest<T> request) where T : AcsResponse
        {
            throw new Exceptions.ClientException("SDK.ServerUnreachable", "The cloud service for region " + _profile?.RegionId + " cannot be reached from this build.");
        }
    }
}

namespace Aliyun.Acs.Core.Profile
{
    public interface IClientProfile
    {
        string RegionId { get; }
    }

    public class DefaultProfile : IClientProfile
    {
        public string RegionId { get; private set; }

        public static DefaultProfile GetProfile(string regionId, string accessKeyId, string secret)
        {
            return new DefaultProfile { RegionId = regionId };
        }
    }
}

namespace Aliyun.Acs.Core.Exceptions
{
    public class ClientException : Exception
    {
        public string ErrorCode { get; private set; }

        public ClientException(string errorCode, string errorMessage) : base(errorCode + " : " + errorMessage)
        {
            ErrorCode = errorCode;
        }
    }

    public class ServerException : ClientException
    {
        public ServerException(string errorCode, string errorMessage) : base(errorCode, errorMessage)
        {
        }
    }
}
