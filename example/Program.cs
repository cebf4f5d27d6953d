/*
 * Builds the host from the command-line arguments and blocks, serving requests until shutdown.
 */
using Allevik.FrameWorkCore.Example;

ExampleHost.Build(args).Run();
