/*
 * Exception whose Message returns stored text, given either as a managed string or as a
 * null-terminated sbyte C string copied at construction.
 */
using System;

namespace BioGenICam
{
public class GenICamException : System.Exception
{
    public unsafe GenICamException(sbyte* str)
   {
        m_Message = new string(str);
   }
    public GenICamException(string message)
    {
        m_Message = message;
    }

     private string m_Message;
    public override string Message
    {
       get {
           return m_Message ;
       }
    }
}
}
