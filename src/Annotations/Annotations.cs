using System;
using System.ComponentModel.DataAnnotations;
using System.Net.Mail;
using System.Web;

namespace Lorlarix.Annotations
{
    public class IsValidEmail : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            try
            {
                MailAddress a = new MailAddress((String)value);
                return true;
            }
            catch { return false; }
        }
    }

    public class IsValidVIN : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            try
            {
                return Misc.IsVINValid((string)value);
            }
            catch { return false; }
        }
    }

    public class IsValidPhone : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return true;            
        }
    }

    public class IsValidTollFree : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return true;
        }
    }

    public class IsValidName : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return true;            
        }
    }
}
