/*
 * Callback signature that receives one DataCollected message and returns nothing.
 */
namespace CSTAHandler
{
    public delegate void DataCollectedDelegate(DataCollected message); 
}
