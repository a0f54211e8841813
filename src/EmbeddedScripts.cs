/*
 * Holds Lua source as C# string constants, next to a public static string array field. The pickle
 * script turns a Lua table graph into text and back. The tables script adds helper functions to
 * the global table library. The debug script defines one function that reports enabled trigger
 * names.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    internal static class EmbeddedScripts
    {
        public static string[] sEmbeddedScripts;

        /// <summary>
        /// pickle gives each table a number in the order ref_ first reaches it, so shared or cyclic
        /// tables are written once, and emits every table as a block of [key]=value entries where a
        /// nested table appears as a one-element table holding its number; ignoring line breaks, a
        /// root whose field a holds an empty table becomes {{["a"]={2},},{},}. unpickle evaluates
        /// that text with load and then, table by table, swaps each one-element placeholder key or
        /// value for the table it numbers, returning table 1.
        /// </summary>
        private const string sPickle = @"
            ----------------------------------------------
            -- Pickle.lua
            -- A table serialization utility for lua
            -- Alex Sample, http://www.alexsample.example, Apr 2000
            -- Freeware
            ----------------------------------------------

            function pickle(t)
                return Pickle:clone():pickle_(t)
                end
  
                Pickle = {
                clone = function (t) local nt={}; for i, v in pairs(t) do nt[i]=v end return nt end 
                }
  
                function Pickle:pickle_(root)
                if type(root) ~= ""table"" then 
                    error(""can only pickle tables, not "".. type(root)..""s"")
                end
                self._tableToRef = {}
                self._refToTable = {}
                local savecount = 0
                self:ref_(root)
                local s = """"
  
                while #self._refToTable > savecount do
                    savecount = savecount + 1
                    local t = self._refToTable[savecount]
                    s = s..""{\n""
                    for i, v in pairs(t) do
                        s = string.format(""%s[%s]=%s,\n"", s, self:value_(i), self:value_(v))
                    end
                    s = s..""},\n""
                end
  
                return string.format(""{%s}"", s)
                end


                function Pickle:value_(v)
                local vtype = type(v)
                if     vtype == ""string"" then return string.format(""%q"", v)
                elseif vtype == ""number"" then return v
                elseif vtype == ""boolean"" then return tostring(v)
                elseif vtype == ""table"" then return ""{""..self:ref_(v)..""}""
                else --error(""pickle a ""..type(v).."" is not supported"")
                end
                end


                function Pickle:ref_(t)
                local ref = self._tableToRef[t]
                if not ref then 
                    if t == self then error(""can't pickle the pickle class"") end
                    table.insert(self._refToTable, t)
                    ref = #self._refToTable
                    self._tableToRef[t] = ref
                end
                return ref
                end

                ----------------------------------------------
                -- unpickle
                ----------------------------------------------


                function unpickle(s)
                if type(s) ~= ""string"" then
                    error(""can't unpickle a ""..type(s).."", only strings"")
                end
                local gentables = load(""return ""..s)
                local tables = gentables()

                for tnum = 1, #tables do
                    local t = tables[tnum]
                    local tcopy = {}; for i, v in pairs(t) do tcopy[i] = v end
                    for i, v in pairs(tcopy) do
                    local ni, nv
                    if type(i) == ""table"" then ni = tables[i[1]] else ni = i end
                    if type(v) == ""table"" then nv = tables[v[1]] else nv = v end
                    t[i] = nil
                    t[ni] = nv
                    end
                end
                return tables[1]
                end
                ";

        /// <summary>
        /// Adds helpers to the global table library: value lookups compare with ==, so tables match
        /// only by identity; length counts every pair, not just the array part, so {1, 2, x=3}
        /// gives 3; isTableOfTables returns true for an empty table; simple_dump prints one level
        /// only.
        /// </summary>
        private const string sTables = @"
        table.containsValue = (function(tbl, value)
            for k, v in pairs(tbl) do
                if v == value then
                    return true
                end
            end
            return false
        end)

        table.removeValue = (function(tbl, value)
            for i, v in ipairs(tbl) do
                if v == value then
                    table.remove(tbl, i)
                end
            end
        end)

        table.getKey = (function(tbl, value)
            for i, v in pairs(tbl) do
                if v == value then
                    return i
                end
            end
            return nil
        end)

        table.length = (function(tbl)
            local length = 0
            for i, v in pairs(tbl) do
                length = length + 1
            end
            return length
        end)

        -- Check to see if the given table contains /only/ other tables
        table.isTableOfTables = (function(tbl)
            for _, v in pairs(tbl) do
                if type(v) ~= ""table"" then
                    return false
                end
            end
            return true
        end)

        -- NOTE: non-recursive
        table.simple_dump = (function(tbl)
            local result = ""dumping ""..tostring(tbl).. ""\n""
            for k, v in pairs(tbl) do
                result = result..tostring(k) .. ""    "" .. tostring(v) .. ""\n""
            end
            print(result)
        end)
        ";

        /// <summary>
        /// Unlike the other scripts this constant is public; the Lua function returns a message
        /// string instead of failing when the global Trigger table is absent.
        /// </summary>
        public const string sDebug = @"
        Debug_TriggerGetEnabledNames = (function()
            if Trigger == nil then
                return 'Trigger table is nil! Trigger system not loaded?'
            end
            return Trigger.GetEnabledNames()
        end)
        ";
    }
}
