/*
 * Acts as the client for a remote JSON web service. It covers account operations (login,
 * registration, password change and reset, PIN codes), catalogue queries, file content download,
 * bug reports and order creation. Every public asynchronous method forwards to a private overload
 * that carries a retry budget, builds a ServiceStack JsonServiceClient for the current server URL,
 * sends one request and passes the outcome to the caller's callback from a task continuation. A
 * WebException advances the shared currentUrlIndex to the next server and re-enters the same
 * overload with one retry fewer; other failures go through Convert first. On success the static
 * LastSucceedUrlIndex records the answering server, and password-bearing requests MD5-hash the
 * password and AES-encrypt the hash before sending it through an encrypted client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRILATO.Common.Utils;
using ServiceStack;
using PRILATO.Common.Exceptions;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;
using GarteLix.MSG;

namespace GarteLix
{
    /// <summary>
    /// One instance holds a server list and a single cursor into it. Every in-flight call on the
    /// instance shares that cursor, so a retry in one call also moves the server used by later
    /// calls on the same instance.
    /// </summary>
    class DataService: IDataService
    {
        /// <summary>
        /// Static, so every instance shares it: the index of the server that last completed a
        /// request. Each success path writes it and the constructor reads it. It is an index into
        /// whatever array the writing instance held, so the constructor assumes it is also in range
        /// for the new array.
        /// </summary>
        public static int LastSucceedUrlIndex;

        /// <summary>
        /// Key handed to GetEncryptedClient for each request that carries credentials or user data;
        /// the same key is used whichever server is current.
        /// </summary>
        const string ServicesEncryptionKey = "<services-encryption-key>";

        /// <summary>
        /// Candidate servers, tried in array order with wrap-around. ServiceUrl indexes this array
        /// directly, so it needs at least one entry.
        /// </summary>
        string[] serverUrls;
        /// <summary>
        /// Position in serverUrls of the server the next client will target. Only SwithUrlIndex
        /// changes it after construction, and success paths copy it to LastSucceedUrlIndex.
        /// </summary>
        int currentUrlIndex;
        /// <summary>
        /// Retry budget given to each new asynchronous call, equal to the URL count, so with N
        /// servers a call makes up to N+1 attempts. Example: 3 servers starting at index 1 are
        /// tried as 1, 2, 0 and then 1 again before the error reaches the callback.
        /// </summary>
        int retryTimes;
        /// <summary>
        /// Starts at the last server that worked for any earlier instance instead of always at
        /// index 0.
        /// </summary>
        public DataService(string[] serverUrls)
        {
            this.serverUrls = serverUrls;
            currentUrlIndex = LastSucceedUrlIndex;
            retryTimes = this.serverUrls.Length;
        }

        /// <summary>
        /// Recomputed on every read, so it follows changes to currentUrlIndex. The format string
        /// comes from the i18n resources with the server entry as argument {0}, so everything
        /// around that entry is set by the resource, not by code.
        /// </summary>
        string ServiceUrl
        {
            get
            {
                return string.Format("ServiceBaseUrl".i18n(), serverUrls[currentUrlIndex]);
            }
        }

        /// <summary>
        /// Turns a failure into the exception handed to callbacks. Server error responses keep the
        /// service's ErrorMessage, while network and serialization failures get localized generic
        /// messages. In those three cases the original stays as InnerException; any other type is
        /// returned unchanged.
        /// </summary>
        Exception Convert(Exception serviceException)
        {
            if (serviceException is WebServiceException)
            {
                // WebServiceException is ServiceStack's error for an HTTP error response and
                // carries the error message reported by the service.
                return new Exception((serviceException as WebServiceException).ErrorMessage, serviceException);
            }

            if (serviceException is WebException)
            {
                // Reached only after the retry budget is spent, because each continuation consumes
                // earlier WebExceptions in its retry branch.
                return new Exception("NetConnectionError".i18n(), serviceException);
            }

            // Raised when a request or reply cannot be serialized or deserialized; the user sees a
            // localized data error instead of the serializer's text.
            if (serviceException is SerializationException)
            {
                return new Exception("DataError".i18n(), serviceException);
            }

            return serviceException;
        }

        /// <summary>
        /// A fresh client is built for every attempt, so a retry picks up the URL chosen by
        /// SwithUrlIndex. AlwaysSendBasicAuthHeader puts the Basic credentials on the first request
        /// rather than waiting for an authentication challenge.
        /// </summary>
        JsonServiceClient GetJsonServiceClient()
        {
            var client = new JsonServiceClient(ServiceUrl);
            client.SetCredentials("<service-user>", "<service-password>");
            client.AlwaysSendBasicAuthHeader = true;
            return client;
        }

        /// <summary>
        /// Advances to the next server and wraps from the last index to 0. Example with 3 URLs at
        /// index 2: 2 + 1 = 3 is not below 3, so the index becomes 0.
        /// </summary>
        private void SwithUrlIndex()
        {
            int nextIndex = currentUrlIndex + 1;
            if (nextIndex >= serverUrls.Length)
                nextIndex = 0;
            currentUrlIndex = nextIndex;
        }

        #region 修改密码

        /// <summary>
        /// The callback receives null when the server accepts the change and an exception
        /// otherwise; no other result is returned.
        /// </summary>
        public void ChangePassword(string userName, string currentPwd, string newPwd, Action<Exception> callback)
        {
            ChangePassword(userName, currentPwd, newPwd, callback, retryTimes);
        }

        /// <summary>
        /// Private overload carrying the remaining retry count; each network failure calls it again
        /// with one fewer.
        /// </summary>
        private void ChangePassword(string userName, string currentPwd, string newPwd, Action<Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // Wraps the plain client so this request goes through ServiceStack encrypted
                // messaging with ServicesEncryptionKey.
                var encryptedClient = client.GetEncryptedClient(ServicesEncryptionKey);
                // Both passwords go through the same hashing helper before encryption, so the
                // plain text is never placed in the request.
                string currentMd5 = PRILATO.Common.Utils.EncryptHelper.GetMD5Hash_bhService(currentPwd);
                string newMd5 = PRILATO.Common.Utils.EncryptHelper.GetMD5Hash_bhService(newPwd);
                // The name is the AES key, so it is lowercased before encryption, and the request
                // sends the same lowercased value. Because userName is reassigned, a retry passes
                // the lowercased name again, and lowercasing it a second time changes nothing.
                userName = userName.ToLower();
                string encryptedCurrentPwd = PRILATO.Common.Utils.EncryptHelper.AESEncrypt(currentMd5, userName);
                string encryptedNewPwd = PRILATO.Common.Utils.EncryptHelper.AESEncrypt(newMd5, userName);
                // SendAsync is called without a response type here; the continuation looks only at
                // the task's status and exception.
                encryptedClient.SendAsync(new ChangePasswordREQ()
                {
                    UserName = userName,
                    CurrentPassword = encryptedCurrentPwd,
                    NewPassword = encryptedNewPwd
                }).ContinueWith(p =>
                    {
                        // The continuation, and therefore the callback, runs on whatever thread
                        // the task scheduler chooses, not necessarily the caller's. A task that
                        // ran to completion means the server answered without error.
                        if (p.Status == TaskStatus.RanToCompletion)
                        {
                            // Remembers this server for instances built later. It reads
                            // currentUrlIndex at completion time, which another call on the same
                            // instance may have moved.
                            LastSucceedUrlIndex = currentUrlIndex;
                            callback(null);
                            return;
                        }

                        // p.Exception is an AggregateException; its InnerException is the first
                        // wrapped exception, the one raised by the send.
                        if (p.Exception.InnerException != null)
                        {
                            // Only transport failures lead to another server. Any other exception
                            // type goes straight to Convert and the callback without further
                            // attempts.
                            if (p.Exception.InnerException is WebException)
                            {
                                // Once remainRetryTimes reaches 0, the WebException falls through
                                // to Convert and becomes the localized network error.
                                if (remainRetryTimes > 0)
                                {
                                    // The cursor moves before recursing so the new client built by
                                    // the recursive call targets the next server.
                                    SwithUrlIndex();
                                    // The recursive call starts a fresh request and this
                                    // continuation returns at once, so the callback fires only
                                    // once, from the final attempt.
                                    ChangePassword(userName, currentPwd, newPwd, callback, remainRetryTimes - 1);
                                    return;
                                }
                            }
                            callback(Convert(p.Exception.InnerException));
                            return;
                        }
                        // Fallback when the aggregate has no inner exception: the
                        // AggregateException is passed on without going through Convert.
                        callback(p.Exception);
                    });
            }
        }
        #endregion

        #region 获得用户有效服务信息
        /// <summary>
        /// On success the callback gets the answer's UsersService with a null exception; on failure
        /// it gets null with an exception.
        /// </summary>
        public void GetUserServices(string userName, Action<UserServiceInfo, Exception> callback)
        {
            GetUserServices(userName, callback, retryTimes);
        }

        private void GetUserServices(string userName, Action<UserServiceInfo, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // Uses the plain client, since only the user name is sent; completion handling
                // follows the same pattern as ChangePassword.
                client.SendAsync<GetUsersServicesANS>(new GetUsersServicesREQ()
                {
                    UserName = userName
                }).ContinueWith(p =>
                {
                    if (p.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = currentUrlIndex;
                        callback(p.Result.UsersService, null);
                        return;
                    }

                    if (p.Exception.InnerException != null)
                    {
                        if (p.Exception.InnerException is WebException)
                        {
                            if (remainRetryTimes > 0)
                            {
                                SwithUrlIndex();
                                GetUserServices(userName, callback, remainRetryTimes - 1);
                                return;
                            }
                        }
                        callback(null, Convert(p.Exception.InnerException));
                        return;
                    }
                    callback(null, p.Exception);
                });
            }
        }
        #endregion

        #region 获得用户已购服务列表
        /// <summary>
        /// Unlike GetUserServices, it delivers the answer's Services as a List of PurchasedService,
        /// or null with an exception.
        /// </summary>
        public void GetUserServices2(string userName, Action<List<PurchasedService>, Exception> callback)
        {
            GetUserServices2(userName, callback, retryTimes);
        }

        private void GetUserServices2(string userName, Action<List<PurchasedService>, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                client.SendAsync<GetUsersServices2ANS>(new GetUsersServices2REQ()
                {
                    UserName = userName
                }).ContinueWith(p =>
                {
                    if (p.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = currentUrlIndex;
                        callback(p.Result.Services, null);
                        return;
                    }

                    if (p.Exception.InnerException != null)
                    {
                        if (p.Exception.InnerException is WebException)
                        {
                            if (remainRetryTimes > 0)
                            {
                                SwithUrlIndex();
                                GetUserServices2(userName, callback, remainRetryTimes - 1);
                                return;
                            }
                        }
                        callback(null, Convert(p.Exception.InnerException));
                        return;
                    }
                    callback(null, p.Exception);
                });
            }
        }
        #endregion

        #region 判断用户名是否存在
        /// <summary>
        /// The bool is the server's Exists flag. false also accompanies every exception, so callers
        /// must check the exception before reading false as "not taken".
        /// </summary>
        public void UserNameExists(string userName, Action<bool, Exception> callback)
        {
            UserNameExists(userName, callback, retryTimes);
        }

        private void UserNameExists(string userName, Action<bool, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                client.SendAsync<GetIsUserNameExistsANS>(new GetIsUserNameExistsREQ()
                {
                    UserName = userName
                }).ContinueWith(p =>
                {
                    if (p.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = currentUrlIndex;
                        callback(p.Result.Exists, null);
                        return;
                    }

                    if (p.Exception.InnerException != null)
                    {
                        if (p.Exception.InnerException is WebException)
                        {
                            if (remainRetryTimes > 0)
                            {
                                SwithUrlIndex();
                                UserNameExists(userName, callback, remainRetryTimes - 1);
                                return;
                            }
                        }
                        callback(false, Convert(p.Exception.InnerException));
                        return;
                    }
                    callback(false, p.Exception);
                });
            }
        }

        #endregion

        #region 获得用户总数
        /// <summary>
        /// The budget comes from serverUrls.Length directly, which equals retryTimes as set in the
        /// constructor, so the attempt count matches the other methods.
        /// </summary>
        public void GetAllUsersCount(Action<int, Exception> callback)
        {
            GetAllUsersCount(callback, serverUrls.Length);
        }

        private void GetAllUsersCount(Action<int, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // The request has no fields. The answer's Count is delivered, and 0 goes with any
                // exception, so a zero count must be read together with the exception argument.
                client.SendAsync<GetUsersCountANS>(new GetUsersCountREQ()).ContinueWith(p =>
                    {
                        if (p.Status == TaskStatus.RanToCompletion)
                        {
                            LastSucceedUrlIndex = currentUrlIndex;
                            callback(p.Result.Count, null);
                            return;
                        }

                        if (p.Exception.InnerException != null)
                        {
                            if (p.Exception.InnerException is WebException)
                            {
                                if (remainRetryTimes > 0)
                                {
                                    SwithUrlIndex();
                                    GetAllUsersCount(callback, remainRetryTimes - 1);
                                    return;
                                }
                            }
                            callback(0, Convert(p.Exception.InnerException));
                            return;
                        }

                        callback(0, p.Exception);
                    });
            }
        }
        #endregion

        #region 获得经纪公司数组
        /// <summary>
        /// Delivers the answer's Brokers list, or null with an exception; no filtering or caching
        /// happens here.
        /// </summary>
        public void GetAllBrokers(Action<List<BrokerInfo>, Exception> callback)
        {
            GetAllBrokers(callback, retryTimes);
        }

        private void GetAllBrokers(Action<List<BrokerInfo>, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // Same status, retry and conversion handling as the other asynchronous methods;
                // only the request type and the delivered field differ.
                client.SendAsync<GetAllBrokersANS>(new GetAllBrokersREQ()).ContinueWith(p =>
                    {
                        if (p.Status == TaskStatus.RanToCompletion)
                        {
                            LastSucceedUrlIndex = currentUrlIndex;
                            callback(p.Result.Brokers, null);
                            return;
                        }

                        if (p.Exception.InnerException != null)
                        {
                            if (p.Exception.InnerException is WebException)
                            {
                                if (remainRetryTimes > 0)
                                {
                                    SwithUrlIndex();
                                    GetAllBrokers(callback, remainRetryTimes - 1);
                                    return;
                                }
                            }
                            callback(null, Convert(p.Exception.InnerException));
                            return;
                        }
                        callback(null, p.Exception);
                    });
            }
        }
        #endregion

        #region 获得产品列表
        /// <summary>
        /// Delivers the answer's Products list over the plain client, or null with an exception.
        /// </summary>
        public void GetAllProducts(Action<List<GarteLix.MSG.Product>, Exception> callback)
        {
            GetAllProducts(callback, retryTimes);
        }

        private void GetAllProducts(Action<List<GarteLix.MSG.Product>, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                client.SendAsync<GetAllProductsANS>(new GetAllProductsREQ()).ContinueWith(p =>
                    {
                        if (p.Status == TaskStatus.RanToCompletion)
                        {
                            LastSucceedUrlIndex = currentUrlIndex;
                            callback(p.Result.Products, null);
                            return;
                        }

                        if (p.Exception.InnerException != null)
                        {
                            if (p.Exception.InnerException is WebException)
                            {
                                if (remainRetryTimes > 0)
                                {
                                    SwithUrlIndex();
                                    GetAllProducts(callback, remainRetryTimes - 1);
                                    return;
                                }
                            }
                            callback(null, Convert(p.Exception.InnerException));
                            return;
                        }
                        callback(null, p.Exception);
                    });
            }
        }
        #endregion

        #region 更改用户信息
        /// <summary>
        /// Sends the UserInfo object as given through the encrypted client; unlike the password
        /// methods, no lowercasing or hashing is applied.
        /// </summary>
        public void ModifyUserInfo(UserInfo userInfo, Action<Exception> callback)
        {
            ModifyUserInfo(userInfo, callback, retryTimes);
        }

        private void ModifyUserInfo(UserInfo userInfo, Action<Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // The encrypted wrapper is created inline and used only for this one send.
                client.GetEncryptedClient(ServicesEncryptionKey).SendAsync(new ModifyUserInfoREQ()
                {
                    UserInfo = userInfo
                }).ContinueWith(p =>
                    {
                        if (p.Status == TaskStatus.RanToCompletion)
                        {
                            LastSucceedUrlIndex = currentUrlIndex;
                            callback(null);
                            return;
                        }

                        if (p.Exception.InnerException != null)
                        {
                            if (p.Exception.InnerException is WebException)
                            {
                                if (remainRetryTimes > 0)
                                {
                                    SwithUrlIndex();
                                    ModifyUserInfo(userInfo, callback, remainRetryTimes - 1);
                                    return;
                                }
                            }
                            callback(Convert(p.Exception.InnerException));
                            return;
                        }

                        callback(p.Exception);
                    });
            }
        }
        #endregion

        #region 发送PIN码
        /// <summary>
        /// The phone number and PINCodePurpose go over the plain client. The callback gets null on
        /// success or the exception otherwise, and a network failure re-sends the request to the
        /// next server.
        /// </summary>
        public void SendPinCode(string phoneNumber, PINCodePurpose purpose, Action<Exception> callback)
        {
            SendPinCode(phoneNumber, purpose, callback, retryTimes);
        }

        private void SendPinCode(string phoneNumber, PINCodePurpose purpose, Action<Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                client.SendAsync<SendPhonePINCodeANS>(new SendPhonePINCodeREQ()
                {
                    PhoneNumber = phoneNumber,
                    Purpose = purpose
                }).ContinueWith(p =>
                    {
                        if (p.Status == TaskStatus.RanToCompletion)
                        {
                            LastSucceedUrlIndex = currentUrlIndex;
                            callback(null);
                            return;
                        }

                        if (p.Exception.InnerException != null)
                        {
                            if (p.Exception.InnerException is WebException)
                            {
                                if (remainRetryTimes > 0)
                                {
                                    SwithUrlIndex();
                                    SendPinCode(phoneNumber, purpose, callback, remainRetryTimes - 1);
                                    return;
                                }
                            }
                            callback(Convert(p.Exception.InnerException));
                            return;
                        }

                        callback(p.Exception);
                    });
            }
        }
        #endregion

        #region 重置密码
        /// <summary>
        /// Authorizes the change with a PIN code instead of the current password; the callback gets
        /// null on success or an exception.
        /// </summary>
        public void ResetPassword(string phoneNumber, string pinCode, string newPwd, Action<Exception> callback)
        {
            ResetPassword(phoneNumber, pinCode, newPwd, callback, retryTimes);
        }

        private void ResetPassword(string phoneNumber, string pinCode, string newPwd, Action<Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                var encryptedClient = client.GetEncryptedClient(ServicesEncryptionKey);
                string newMd5 = PRILATO.Common.Utils.EncryptHelper.GetMD5Hash_bhService(newPwd);
                // Here the phone number, exactly as passed and not lowercased, is the AES key for
                // the new password hash, whereas login and registration use the lowercased user
                // name.
                string encryptedNewPwd = PRILATO.Common.Utils.EncryptHelper.AESEncrypt(newMd5, phoneNumber);
                encryptedClient.SendAsync(new ResetPasswordREQ()
                {
                    PhoneNumber = phoneNumber,
                    PinCode = pinCode,
                    Password = encryptedNewPwd
                }).ContinueWith(p =>
                    {
                        if (p.Status == TaskStatus.RanToCompletion)
                        {
                            LastSucceedUrlIndex = currentUrlIndex;
                            callback(null);
                            return;
                        }

                        if (p.Exception.InnerException != null)
                        {
                            if (p.Exception.InnerException is WebException)
                            {
                                if (remainRetryTimes > 0)
                                {
                                    SwithUrlIndex();
                                    ResetPassword(phoneNumber, pinCode, newPwd, callback, remainRetryTimes - 1);
                                    return;
                                }
                            }
                            callback(Convert(p.Exception.InnerException));
                            return;
                        }
                        callback(p.Exception);
                    });
            }
        }
        #endregion

        #region 检查PIN码
        /// <summary>
        /// Delivers the answer's IsValid flag. false also goes with every exception, so false alone
        /// does not prove the code was rejected.
        /// </summary>
        public void CheckPinCode(string phoneNumber, string code, Action<bool, Exception> callback)
        {
            CheckPinCode(phoneNumber, code, callback, retryTimes);
        }

        private void CheckPinCode(string phoneNumber, string code, Action<bool, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                var encryptedClient = client.GetEncryptedClient(ServicesEncryptionKey);
                encryptedClient.SendAsync<CheckPINCodeANS>(new CheckPINCodeREQ()
                {
                    PinCode = code,
                    PhoneNumber = phoneNumber,
                }).ContinueWith(p =>
                    {
                        if (p.Status == TaskStatus.RanToCompletion)
                        {
                            LastSucceedUrlIndex = currentUrlIndex;
                            callback(p.Result.IsValid, null);
                            return;
                        }

                        if (p.Exception.InnerException != null)
                        {
                            if (p.Exception.InnerException is WebException)
                            {
                                if (remainRetryTimes > 0)
                                {
                                    SwithUrlIndex();
                                    CheckPinCode(phoneNumber, code, callback, remainRetryTimes - 1);
                                    return;
                                }
                            }
                            callback(false, Convert(p.Exception.InnerException));
                            return;
                        }
                        callback(false, p.Exception);
                    });
            }
        }
        #endregion

        #region 用户注册
        /// <summary>
        /// Registers with a PIN code and a password; the password is hashed and encrypted, the
        /// other fields are sent as given.
        /// </summary>
        public void UserRegister(UserInfo userInfo, string pinCode, string password, Action<Exception> callback)
        {
            UserRegister(userInfo, pinCode, password, callback, retryTimes);
        }

        private void UserRegister(UserInfo userInfo, string pinCode, string password, Action<Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                var encryptedClient = client.GetEncryptedClient(ServicesEncryptionKey);

                // Only the AES key uses the lowercased name, and the UserInfo object, including
                // its UserName, is sent unchanged. UserName must not be null because ToLower is
                // called on it.
                string userName = userInfo.UserName.ToLower();
                string md5 = PRILATO.Common.Utils.EncryptHelper.GetMD5Hash_bhService(password);
                string encryptedPwd = PRILATO.Common.Utils.EncryptHelper.AESEncrypt(md5, userName);
                encryptedClient.SendAsync(new UserRegisterREQ()
                {
                    PINCode = pinCode,
                    User = userInfo,
                    Password = encryptedPwd
                }).ContinueWith(p =>
                    {
                        if (p.Status == TaskStatus.RanToCompletion)
                        {
                            LastSucceedUrlIndex = currentUrlIndex;
                            callback(null);
                            return;
                        }

                        if (p.Exception.InnerException != null)
                        {
                            if (p.Exception.InnerException is WebException)
                            {
                                if (remainRetryTimes > 0)
                                {
                                    SwithUrlIndex();
                                    UserRegister(userInfo, pinCode, password, callback, remainRetryTimes - 1);
                                    return;
                                }
                            }
                            callback(Convert(p.Exception.InnerException));
                            return;
                        }
                        callback(p.Exception);
                    });
            }
        }
        #endregion

        #region 用户登录
        /// <summary>
        /// On success the callback gets the answer's UserInfo and Guid token; on failure it gets
        /// null and Guid.Empty with the exception.
        /// </summary>
        public void UserLogin(string userName, string password, Action<UserInfo, Guid, Exception> callback)
        {
            UserLogin(userName, password, callback, retryTimes);
        }

        private void UserLogin(string userName, string password,  Action<UserInfo, Guid, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                var encryptedClient = client.GetEncryptedClient(ServicesEncryptionKey);

                // Lowercased for the same reason as in ChangePassword: it is both the AES key and
                // the name sent, and a retry reuses the reassigned value.
                userName = userName.ToLower();
                string md5 = PRILATO.Common.Utils.EncryptHelper.GetMD5Hash_bhService(password);
                string encryptedPwd = PRILATO.Common.Utils.EncryptHelper.AESEncrypt(md5, userName);
                encryptedClient.SendAsync<LogInANS>(new LogInREQ()
                {
                    UserName = userName,
                    Password = encryptedPwd
                }).ContinueWith(p =>
                    {
                        if (p.Status == TaskStatus.RanToCompletion)
                        {
                            LastSucceedUrlIndex = currentUrlIndex;
                            callback(p.Result.UserInfo, p.Result.Token, null);
                            return;
                        }

                        if (p.Exception.InnerException != null)
                        {
                            if (p.Exception.InnerException is WebException)
                            {
                                if (remainRetryTimes > 0)
                                {
                                    SwithUrlIndex();
                                    UserLogin(userName, password, callback, remainRetryTimes - 1);
                                    return;
                                }
                            }
                            callback(null, Guid.Empty, Convert(p.Exception.InnerException));
                            return;
                        }
                        callback(null, Guid.Empty, p.Exception);
                    });
            }
        }

        /// <summary>
        /// Blocking counterpart of UserLogin that runs its attempts in a loop on the calling
        /// thread. It reports only through out parameters: any failure leaves userInfo null and
        /// token Guid.Empty, and no exception from the send reaches the caller.
        /// </summary>
        public void UserLoginSync(string userName, string password, int timeoutS, out UserInfo userInfo, out Guid token)
        {
            using (var client = GetJsonServiceClient())
            {
                // timeoutS is whole seconds applied to each send; new TimeSpan(0, 0, 5) gives five
                // seconds, so a fully failing login with 3 servers can block for about three
                // timeouts.
                client.Timeout = new TimeSpan(0, 0, timeoutS);
                // The encrypted wrapper is built once from this client before the loop and reused
                // for every attempt.
                var encryptedClient = client.GetEncryptedClient(ServicesEncryptionKey);

                userName = userName.ToLower();
                string md5 = PRILATO.Common.Utils.EncryptHelper.GetMD5Hash_bhService(password);
                string encryptedPwd = PRILATO.Common.Utils.EncryptHelper.AESEncrypt(md5, userName);

                // The loop runs while the budget is above 0, so the synchronous path makes at most
                // retryTimes attempts, one fewer than the asynchronous methods: 3 servers give 3
                // attempts.
                int remainRetryTimes = retryTimes;
                // The defaults are set before the loop, so every exit without success leaves null
                // and Guid.Empty.
                userInfo = null;
                token = Guid.Empty;

                while (remainRetryTimes > 0)
                {
                    try
                    {
                        // Send blocks until the reply or an exception; a reply sets both out
                        // values and returns immediately.
                        var result = encryptedClient.Send<LogInANS>(new LogInREQ()
                             {
                                 UserName = userName,
                                 Password = encryptedPwd
                             });
                        LastSucceedUrlIndex = currentUrlIndex;
                        userInfo = result.UserInfo;
                        token = result.Token;
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Only an exception whose InnerException is a WebException leads to
                        // another attempt; any other failure ends the method at once with the
                        // defaults.
                        if (ex.InnerException is WebException)
                        {
                            if (remainRetryTimes > 0)
                            {
                                // Advances the shared cursor and spends one unit of budget, which
                                // is what ends the loop after repeated network failures.
                                SwithUrlIndex();
                                remainRetryTimes--;
                            }
                        }
                        else
                        {
                            // The exception is dropped here; callers see only the null userInfo
                            // and empty token.
                            return;
                        }
                    }
                }
            }
        }
        #endregion

        #region 查询广告
        /// <summary>
        /// Always asks for online ads only, because OnlyOnline is fixed to true, and delivers the
        /// answer's ADs list or null with an exception.
        /// </summary>
        public void QueryADs(Action<List<AD>, Exception> callback)
        {
            QueryADs(callback, retryTimes);
        }

        private void QueryADs(Action<List<AD>, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                client.SendAsync<QueryADANS>(new QueryADREQ()
                {
                    OnlyOnline = true
                }).ContinueWith(p =>
                    {
                        if (p.Status == TaskStatus.RanToCompletion)
                        {
                            LastSucceedUrlIndex = currentUrlIndex;
                            callback(p.Result.ADs, null);
                            return;
                        }

                        if (p.Exception.InnerException != null)
                        {
                            if (p.Exception.InnerException is WebException)
                            {
                                if (remainRetryTimes > 0)
                                {
                                    SwithUrlIndex();
                                    QueryADs(callback, remainRetryTimes - 1);
                                    return;
                                }
                            }
                            callback(null, Convert(p.Exception.InnerException));
                            return;
                        }
                        callback(null, p.Exception);
                    });
            }
        }
        #endregion

        #region 获得文件内容
        /// <summary>
        /// Fetches the bytes identified by an MD5 string over the plain client; null bytes go with
        /// any exception.
        /// </summary>
        public void GetContent(string md5, Action<byte[], Exception> callback)
        {
            GetContent(md5, callback, retryTimes);
        }

        private void GetContent(string md5, Action<byte[], Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                client.SendAsync<GetContentANS>(new GetContentREQ()
                {
                    MD5 = md5,
                }).ContinueWith(p =>
                    {
                        if (p.Status == TaskStatus.RanToCompletion)
                        {
                            LastSucceedUrlIndex = currentUrlIndex;
                            callback(p.Result.Content, null);
                            return;
                        }

                        if (p.Exception.InnerException != null)
                        {
                            if (p.Exception.InnerException is WebException)
                            {
                                if (remainRetryTimes > 0)
                                {
                                    SwithUrlIndex();
                                    GetContent(md5, callback, remainRetryTimes - 1);
                                    return;
                                }
                            }
                            callback(null, Convert(p.Exception.InnerException));
                            return;
                        }
                        callback(null, p.Exception);
                    });
            }
        }
        #endregion

        #region 报告异常
        /// <summary>
        /// The callback gets null on success or the exception; the attachment bytes are sent as
        /// given.
        /// </summary>
        public void ReportBug(string userName, string description, byte[] attatchment, Action<Exception> callback)
        {
            ReportBug(userName, description, attatchment, callback, retryTimes);
        }

        private void ReportBug(string userName, string description, byte[] attatchment, Action<Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                // The request is rebuilt on every attempt, so a retry sends the whole attachment
                // again to the next server.
                ReportBugREQ req = new ReportBugREQ()
                            {
                                UserName = userName,
                                Description = description,
                                AttachmentContent = attatchment
                            };
                client.SendAsync(req).ContinueWith(p =>
                    {
                        if (p.Status == TaskStatus.RanToCompletion)
                        {
                            LastSucceedUrlIndex = currentUrlIndex;
                            callback(null);
                            return;
                        }

                        if (p.Exception.InnerException != null)
                        {
                            if (p.Exception.InnerException is WebException)
                            {
                                if (remainRetryTimes > 0)
                                {
                                    SwithUrlIndex();
                                    ReportBug(userName, description, attatchment, callback, remainRetryTimes - 1);
                                    return;
                                }
                            }
                            callback(Convert(p.Exception.InnerException));
                            return;
                        }
                        callback(p.Exception);
                    });
            }
        }
        #endregion

        #region 查询报告公告
        /// <summary>
        /// Sends a symbol code and a last ID. On success the callback gets the answer's MesList and
        /// LastID; on failure it gets null and 0 with the exception.
        /// </summary>
        public void QueryReportNotice(string symbolCode, long lastId, Action<List<string>, long, Exception> callback)
        {
            QueryReportNotice(symbolCode, lastId, callback, retryTimes);
        }

        private void QueryReportNotice(string symbolCode, long lastId, Action<List<string>, long, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                QueryReportNoticeREQ req = new QueryReportNoticeREQ()
                {
                    LastID = lastId,
                    SymbolCode = symbolCode
                };

                client.SendAsync<QueryReportNoticeANS>(req).ContinueWith(p =>
                    {
                        if (p.Status == TaskStatus.RanToCompletion)
                        {
                            LastSucceedUrlIndex = currentUrlIndex;
                            callback(p.Result.MesList, p.Result.LastID, null);
                            return;
                        }

                        if (p.Exception.InnerException != null)
                        {
                            if (p.Exception.InnerException is WebException)
                            {
                                if (remainRetryTimes > 0)
                                {
                                    SwithUrlIndex();
                                    QueryReportNotice(symbolCode, lastId, callback, remainRetryTimes - 1);
                                    return;
                                }
                            }
                            // 0 here is only the failure default and should not be treated as a
                            // LastID from the server.
                            callback(null, 0, Convert(p.Exception.InnerException));
                            return;
                        }
                        callback(null, 0, p.Exception);
                    });
            }
        }
        #endregion

        #region 生成订单
        /// <summary>
        /// On success the callback gets the answer's ShortOrderId and WxPayUrl strings; on failure
        /// it gets two nulls with the exception.
        /// </summary>
        public void GenerateNewOrder(Guid productId, PayWay payWay, string userName, Action<string , string, Exception> callback)
        {
            GenerateNewOrder(productId, payWay, userName, callback, retryTimes);
        }

        private void GenerateNewOrder(Guid productId, PayWay payWay, string userName, Action<string, string, Exception> callback, int remainRetryTimes)
        {
            using (var client = GetJsonServiceClient())
            {
                GenerateNewOrderREQ req = new GenerateNewOrderREQ()
                {
                    PayWay = payWay,
                    ProductId = productId,
                    UserName = userName
                };

                // Same completion handling as the other methods, so a WebException sends a new
                // order request to the next server while budget remains.
                client.SendAsync<GenerateNewOrderANS>(req).ContinueWith(p =>
                {
                    if (p.Status == TaskStatus.RanToCompletion)
                    {
                        LastSucceedUrlIndex = currentUrlIndex;
                        callback(p.Result.ShortOrderId, p.Result.WxPayUrl, null);
                        return;
                    }

                    if (p.Exception.InnerException != null)
                    {
                        if (p.Exception.InnerException is WebException)
                        {
                            if (remainRetryTimes > 0)
                            {
                                SwithUrlIndex();
                                GenerateNewOrder(productId, payWay, userName, callback, remainRetryTimes - 1);
                                return;
                            }
                        }
                        callback(null, null, Convert(p.Exception.InnerException));
                        return;
                    }
                    callback(null, null, p.Exception);
                });
            }
        }
        #endregion
    }
}
