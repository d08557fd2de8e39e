/*
 * Declares the exception for failed saves, holding a message and an optional underlying cause.
 */
using Godot;
using CampingManager.Core;
using CampingManager.Content;
using System;
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text.Json;

namespace CampingManager.Sim;

public sealed class SaveException : Exception { public SaveException(string message, Exception? inner = null) : base(message, inner) { } }
