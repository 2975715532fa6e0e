// Token types for the generated parser
// 
// NOTE: MACHINE-GENERATED CODE, DO NOT EDIT!
// NET CF needs more namespaces
#if NETCF
using TinyPG;
using System;
#else
#endif

//! Enumerates all nonterminals and terminals
namespace TinyPG
{
  public enum TokenType
  {
    _NONE_, _UNDETERMINED_, Start, Top, Index, OptionBlock, Option, ParamBlock, FormatNumber, EscapeTags, BasicText, TagsAsText,
    INDEX, OPTION_BLOCK_START, OPTION_BLOCK_END, OPTION_SET, OPTION_PARAM_BLOCK, OPTION_PARAM_SEP, PARAMETER, FORMAT, ESCAPE, TAGS, NOT_TAGS,
    EOF, WHITESPACE
  }
}
