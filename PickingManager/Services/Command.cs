/*
 * Pairs an integer id and text with an Action delegate.
 */
using System;

namespace PickingManager.Services
{
    public class Command
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public Action Action { get; set; }
    }
}
