-- True when txt contains term as a whole word (case-insensitive)
CREATE OR REPLACE FUNCTION contains_term(text, text) RETURNS boolean AS $$
  SELECT $1 ~* ('(^|\W)' || regexp_replace($2, '([^[:alnum:][:space:]])', '\\\1', 'g') || '($|\W)');
$$ LANGUAGE sql IMMUTABLE;
