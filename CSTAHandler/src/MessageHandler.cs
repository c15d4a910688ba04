/*
 * Callback signature that receives one Message and returns nothing.
 */
namespace CSTAHandler
{
    public delegate void MessageHandler(Message message); 
}
