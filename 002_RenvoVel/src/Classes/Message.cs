/*
 * A plain data holder for one message's text, author's username and optional creation and viewing
 * times.
 */
using System;

namespace RenvoVel.Classes
{
    public class Message
    {
        public int Id { get; set; }
        public string MessageText { get; set; }
        public string Username { get; set; }
        public DateTime? DateCreated { get; set; }
        public DateTime? DateViewed { get; set; }

        }
}
