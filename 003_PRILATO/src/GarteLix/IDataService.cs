/*
 * Declares the calls a client makes to a data service for users, brokers, products, PIN codes,
 * passwords, ads, content, bug reports, report notices and orders. Each member except
 * UserLoginSync is asynchronous. It takes its inputs and an Action callback whose last argument is
 * an Exception, so results and errors come back through the same delegate.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using GarteLix.MSG;

namespace GarteLix
{
    interface IDataService
    {
        void GetAllUsersCount(Action<int, Exception> callback);
        void GetAllBrokers(Action<List<BrokerInfo>, Exception> callback);
        void GetAllProducts(Action<List<Product>, Exception> callback);
        void GetUserServices(string userName, Action<UserServiceInfo, Exception> callback);
        void GetUserServices2(string userName, Action<List<PurchasedService>, Exception> callback);
        void UserNameExists(string userName, Action<bool, Exception> callback);
        void ChangePassword(string userName, string currentPwd, string newPwd, Action<Exception> callback);
        void ModifyUserInfo(UserInfo userInfo, Action<Exception> callback);
        void SendPinCode(string phoneNumber, PINCodePurpose purpose, Action<Exception> callback);
        void ResetPassword(string phoneNumber, string pinCode, string newPwd, Action<Exception> callback);
        void CheckPinCode(string phoneNumber, string code, Action<bool, Exception> callback);
        void UserRegister(UserInfo userInfo, string pinCode, string password, Action<Exception> callback);
        void UserLogin(string userName, string password, Action<UserInfo, System.Guid, Exception> callback);
        /// <summary>
        /// The only synchronous member. It takes a timeoutS value and returns the user and token
        /// through out parameters, so, unlike UserLogin, it has no Exception argument for reporting
        /// failure.
        /// </summary>
        void UserLoginSync(string userName, string password, int timeoutS, out UserInfo userInfo, out Guid token);
        void QueryADs(Action<List<AD>, Exception> callback);
        void GetContent(string md5, Action<byte[], Exception> callback);
        void ReportBug(string userName, string description, byte[] attatchment, Action<Exception> callback);
        void QueryReportNotice(string symbolCode, long lastId, Action<List<string>, long, Exception> callback);
        void GenerateNewOrder(Guid productId, PayWay payWay, string userName, Action<string, string, Exception> callback);
    }
}
