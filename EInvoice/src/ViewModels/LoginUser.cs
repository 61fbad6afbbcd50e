/*
 * Login and forgot-password form models; MVC validation rejects a null, empty or whitespace
 * UserCode or Password with the given messages.
 */
using EInvoice.App_Code;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace EInvoice.ViewModels
{
    public class LoginUser
    {

        [Required(ErrorMessage = "Please enter User Code")]
        public string UserCode { get; set; }

        [Required(ErrorMessage = "Please enter Password")]
        public string Password { get; set; }

        public string ReturnUrl { get; set; }

        /// <summary>
        /// ModuleList carries no validation and stays null unless set.
        /// </summary>
        public List<SelectListItem> ModuleList { get; set; }
    }

    public class ForgotPasswordUser
    {

        [Required(ErrorMessage = "Please enter User Code")]
        public string UserCode { get; set; }

        public string Token { get; set; }
    }
}
