/*
 * Static helpers for the service: a format check for a key argument, lookup of this machine's IPv4
 * addresses through DNS, and a tally of queue items and their calls by state. The methods share no
 * state and can be called in any order. Both address methods perform two blocking DNS lookups per
 * call, and the tally reads the core's QueueItems once.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using GlobalTypes;
using Queue = GlobalTypes.Queue;
using Call = GlobalTypes.Call;

namespace SyroNix
{
    public class Utilities
    {
        /// <summary>
        /// Проверяет, является ли входящий аргумент ключом GUID-формата         
        /// </summary>
        /// <param name="key">Ключ, формат которого проверяется</param>
        /// <returns>TRUE, если аргумент является GUID-строкой, либо специальным словом "garriraclearregistry"
        ///          FALSE в противном случае</returns>
        public static bool CheckArgumentIsKey(string key)
        {
            // A fixed literal word is accepted before any format check, so it passes even though
            // it does not meet the length rule.
            if (key == "garriraclearregistry")
                return true;

            // The key must not be null, because Length is read here; anything other than exactly
            // 62 characters is rejected.
            if (key.Length != 62)
                return false;

            bool hasNumber = false;

            // Each character must be a hex digit in either case, or a dash at position 8, 17, 26,
            // 35, 44 or 53. Dashes there are allowed but not required, because hex digits pass at
            // every position. Example: a dash at position 9 makes the method return false.
            for (int i = 0; i < key.Length; ++i)
            {
                if ((key[i] >= '0' && key[i] <= '9') ||
                    (key[i] >= 'A' && key[i] <= 'F') ||
                    (key[i] >= 'a' && key[i] <= 'f'))
                {
                    hasNumber = true;
                    continue;
                }

                if ((key[i] == '-') &&
                    (i == 8 || i == 17 || i == 26 || i == 35 || i == 44 || i == 53))
                    continue;

                return false;
            }

            return hasNumber;
        }

        /// <summary>
        /// Получает первый "мой" ip адрес из множества возможных
        /// </summary>
        /// <returns>Первый ip адрес из множества возможных IP-адресов данного устройства</returns>
        public static string GetFirstMyIP()
        {
            // The local host name is resolved, then the name returned by that lookup is resolved
            // again, and addresses come from the second result; resolution failures surface as
            // exceptions from Dns.
            IPHostEntry myHost = Dns.GetHostEntry(Dns.GetHostName());
            IPHostEntry selfHost = Dns.GetHostEntry(myHost.HostName);

            foreach (IPAddress address in selfHost.AddressList)
            {
                // Only IPv4 addresses qualify; the first one in resolver order is returned, and
                // null when the host has none.
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    return address.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Получает все "мои" возможные ip адреса
        /// </summary>
        /// <returns>Множество возможных IP-адресов данного устройства</returns>
        public static List<string> GetAllMyIP()
        {
            List<string> resIps = new List<string>();

            IPHostEntry myHost = Dns.GetHostEntry(Dns.GetHostName());
            IPHostEntry selfHost = Dns.GetHostEntry(myHost.HostName);

            // Same two-step lookup as GetFirstMyIP, but every IPv4 address is collected; the list
            // is empty, not null, when none are found.
            foreach (IPAddress address in selfHost.AddressList)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    resIps.Add(address.ToString());
                }
            }

            return resIps;
        }

        /// <summary>
        /// Получить информацию по статистике по задачам для текущего запуска сервиса
        /// </summary>
        /// <returns>Все данные о задачах по их состоянию</returns>
        public static int[] GetItemsByState(Core core)
        {
            int itemsWaiting2Handle = 0;
            int itemsInProcess = 0;
            int itemsComplete = 0;
            int itemsErrors = 0;

            int callsInProcess = 0;

            // Each item has one state, so it adds to at most one of the first four counters, and
            // states not listed add to none; callsInProcess is counted separately from the item's
            // call.
            foreach (Queue.Item.QueueItem item in core.QueueItems)
            {
                if (item.QueueItemState == Queue.Item.QueueItemStates.QUEUE_ITEM_STATE_COMPLETE)
                    ++itemsComplete;

                if (item.QueueItemState == Queue.Item.QueueItemStates.QUEUE_ITEM_STATE_ERROR)
                    ++itemsErrors;

                if (item.QueueItemState == Queue.Item.QueueItemStates.QUEUE_ITEM_STATE_WAITING_2_HANDLE)
                    ++itemsWaiting2Handle;

                if (item.QueueItemState == Queue.Item.QueueItemStates.QUEUE_ITEM_STATE_IN_PROCESS
                    || item.QueueItemState == Queue.Item.QueueItemStates.QUEUE_ITEM_STATE_GETTING_RESULT
                    || item.QueueItemState == Queue.Item.QueueItemStates.QUEUE_ITEM_STATE_WAIT_RESULT)
                {
                    ++itemsInProcess;
                }

                // A call counts as in process when it exists and is in none of the five listed
                // states. Example: an item in WAIT_RESULT whose call is in some other state raises
                // both itemsInProcess and callsInProcess.
                if (item.QueueItemCall != null && item.QueueItemCall.CallState != Call.CallStates.CALL_INITIAL
                    && item.QueueItemCall.CallState != Call.CallStates.CALL_INVITE_NOSIPACC
                    && item.QueueItemCall.CallState != Call.CallStates.CALL_INVITE_ERROR
                    && item.QueueItemCall.CallState != Call.CallStates.CALL_WAITING_QUEUE
                    && item.QueueItemCall.CallState != Call.CallStates.CALL_ERROR_QUEUE)
                {
                    ++callsInProcess;
                }
            }

            // Index order: 0 waiting, 1 in process, 2 complete, 3 errors, 4 calls in process.
            return new int[] { itemsWaiting2Handle, itemsInProcess, itemsComplete, itemsErrors, callsInProcess};
        }
    }
}
