/*
 * Declares user account operations on UserVM: query, update, delete and activation toggling,
 * linking a user id to company ids, existence checks, and password update and lookup by user code.
 */
using System.Collections.Generic;
using EInvoice.ViewModels;

namespace EInvoice.Repository
{
    interface IUser
    {
        IEnumerable<UserVM> GetUser(UserVM user);
        void AddUserCompany(int userId, List<int> companyId);
        bool UpdateUser(UserVM user);
        bool DeleteUser(UserVM user);
        bool ActiveDeactiveUser(UserVM user);
        /// <summary>
        /// Unlike CheckUserExist, this check and CheckEmailExist return void, so their outcome
        /// cannot reach the caller as a return value.
        /// </summary>
        void CheckUserCodeExist(UserVM user);
        bool CheckUserExist(string userCode);
        void CheckEmailExist(UserVM user);
        void UpdatePassword(int userId, string password);
        string GetPassword(string userCode);
    }

}
