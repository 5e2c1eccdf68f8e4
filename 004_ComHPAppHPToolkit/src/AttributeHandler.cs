/*
 * Holds only a nested delegate type taking a sender and an Attribute.
 */
using System;

namespace Com.HP.App.HPToolkit
{
	public class AttributeHandler
	{
        public delegate void FireEventHandler(object sender, Attribute fe);

        public AttributeHandler()
        {
        }
    }
}
