/*
 * Relays each SendMessage call to every connected client as a ReceiveMessage event carrying the
 * user and message.
 */
using Microsoft.AspNetCore.SignalR;
using System;
using System.Threading.Tasks;

namespace Galdevex.Hubs
{
    public class SignalRNotificationHub : Hub
    {
        public async Task SendMessage(string user, string message)
        {
            await Clients.All.SendAsync("ReceiveMessage", user, message);
        }
    }
}
